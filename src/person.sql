create table Teacher (
    Id varchar(36) not null primary key,
    Name varchar(50),
    Sex int
);
create table Student (
    Id varchar(36) not null primary key,
    Tid varchar(36),
    Name varchar(50)
);
