/*
 * Tests the program's entry point and the connection extensions against the person catalog. Each
 * test starts from OpenEmptyPerson, which leaves Teacher and Student empty, and then seeds rows
 * through AddTeacher and AddStudent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

namespace Dapper.Test.Tests
{
    // One class, since every test works on the same person.db.
    public class ProgramTests
    {
        /// <summary>
        /// Opening creates person.db from person.sql the first time, so the two deletes are what
        /// give each test empty tables.
        /// </summary>
        static IDbConnection OpenEmptyPerson()
        {
            var conn = new SqlConnection("Data Source=localhost;Initial Catalog=person");
            conn.Open();
            conn.Execute("delete from Student");
            conn.Execute("delete from Teacher");
            return conn;
        }

        static void AddTeacher(IDbConnection conn, string id, string name, Sex sex)
        {
            // A Teacher is neither a Hashtable nor IConvertible, so Execute hands it to Dapper,
            // which binds @Id, @Name and @Sex from its properties.
            conn.Execute("insert into Teacher(Id,Name,Sex) values(@Id,@Name,@Sex)", new Teacher { Id = id, Name = name, Sex = sex });
        }

        static void AddStudent(IDbConnection conn, string id, string name, string tid)
        {
            conn.Execute("insert into Student(Id,Name,Tid) values(@Id,@Name,@Tid)", new Student { Id = id, Name = name, Tid = tid });
        }

        [Fact]
        public void MainLeavesOneTeacherAndHerTwoStudents()
        {
            // This connection is disposed before Main runs, so the seeded rows are written and
            // Main opens the catalog on its own.
            using (var conn = OpenEmptyPerson())
            {
                AddTeacher(conn, "t1", "li", Sex.Boy);
                AddTeacher(conn, "t2", "zhao", Sex.Girl);
                AddStudent(conn, "s1", "chen", "t1");
            }
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                typeof(Teacher).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // Restoring in finally keeps later output off the StringWriter even when Main
                // throws.
                Console.SetOut(console);
            }
            Assert.Equal("OK", output.ToString().Trim());
            // Dapper opens the closed connection for each query, and only Initial Catalog is read
            // to find the file.
            using (var conn = new SqlConnection("Initial Catalog=person"))
            {
                var teacher = Assert.Single(conn.Query<Teacher>("select * from Teacher"));
                Assert.Equal("wang", teacher.Name);
                Assert.Equal(Sex.Girl, teacher.Sex);
                var students = conn.Query<Student>("select * from Student order by Name").ToList();
                Assert.Equal(new[] { "hao", "wang" }, students.Select(s => s.Name));
                Assert.All(students, s => Assert.Equal(teacher.Id, s.Tid));
            }
        }

        [Fact]
        public void SingleEnumValueFillsHashPlaceholder()
        {
            using (var conn = OpenEmptyPerson())
            {
                AddTeacher(conn, "t1", "li", Sex.Boy);
                AddTeacher(conn, "t2", "zhao", Sex.Girl);
                AddTeacher(conn, "t3", "wu", Sex.Boy);
                // An enum is IConvertible, so after #Sex# becomes @Sex the single value fills it;
                // t1 and t3 match, giving 2.
                Assert.Equal(2, conn.Execute("delete from Teacher where Sex=#Sex#", Sex.Boy));
                Assert.Equal(new[] { "zhao" }, conn.Query<Teacher>("select * from Teacher").Select(t => t.Name));
            }
        }

        [Fact]
        public void HashtableFillsHashAndAtPlaceholders()
        {
            using (var conn = OpenEmptyPerson())
            {
                AddStudent(conn, "s1", "chen", "t1");
                AddStudent(conn, "s2", "zhou", "t1");
                AddStudent(conn, "s3", "chen", "t2");
                var param = new Hashtable();
                param.Add("Tid", "t1");
                param.Add("Name", "chen");
                // #Tid# is rewritten to @Tid, and both keys become parameters; only s1 has Tid t1
                // and Name chen, so one row goes.
                Assert.Equal(1, conn.Execute("delete from Student where Tid=#Tid# and Name=@Name", param));
                Assert.Equal(new[] { "s2", "s3" }, conn.Query<Student>("select * from Student order by Id").Select(s => s.Id));
            }
        }

        [Fact]
        public void RowsComeAsDictionariesOfColumnToValue()
        {
            using (var conn = OpenEmptyPerson())
            {
                AddTeacher(conn, "t1", "li", Sex.Girl);
                var row = Assert.Single(conn.Query<Dictionary<string, object>>("select * from Teacher"));
                // SQLite hands integers back as Int64, so the stored Sex compares as 2L rather
                // than as the enum.
                Assert.Equal(new Dictionary<string, object> { { "Id", "t1" }, { "Name", "li" }, { "Sex", 2L } }, row);
            }
        }
    }
}
