/*
 * Runs a fixed sequence of SQL statements through Dapper extension methods on one SQL Server
 * connection: a query into dictionaries, several deletes, inserts of one teacher and two students
 * linked by the teacher's id, two multi-mapped join queries, and a transaction that is always
 * rolled back. Teacher and Student are the row types Dapper fills by matching column names.
 * Teacher's Student list is filled only by the join callbacks. The order matters: the students
 * must be inserted with the saved teacher id before the join queries, or those queries find no
 * matching students.
 */
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Dapper.Test
{
    class Program
    {
        static string connectionString = "Data Source=ADMIN-PC;Initial Catalog=person;Integrated Security=false;User ID=sa;Password=<password>";
        static void Main(string[] args)
        {
            using (IDbConnection conn = new SqlConnection(connectionString))
            {
                Teacher tea = new Teacher();
                Student stu = new Student();
                string sql = "";
                int rev = 0;


                // The connection is opened once and kept open for every later call, and
                // BeginTransaction further down requires it to be open.
                conn.Open();
                //查询
                sql = "select * from student";
                List<Dictionary<string, object>> dictList = conn.Query<Dictionary<string, object>>(sql).ToList();
                //无参数的删除
                sql = "delete from Teacher where Sex=#Sex#";
                rev = conn.Execute(sql, Sex.Boy);              
                //带参数的删除
                sql = "delete from Student where Id=#Id# and Name=@Name and Name=@Name1";
                var paramTable1 = new Hashtable();
                paramTable1.Add("Id", "123" );
                paramTable1.Add("Name", "s1234");
                paramTable1.Add("Name1", "d12345");
                rev = conn.Execute(sql, paramTable1);
                //无参数的删除
                sql = "delete from Teacher";
                rev = conn.Execute(sql);
                //无参数的删除
                sql = "delete from Student";
                rev = conn.Execute(sql);

                //清空表
                sql = "delete from Teacher";
                rev = conn.Execute(sql);
                sql = "insert into Teacher(Id,Name,Sex) values(#Id#,#Name#,#Sex#)";
                // The id is kept so both students' Tid point at this teacher, which the join on
                // Teacher.Id=Student.Tid later relies on.
                var teacherId = Guid.NewGuid().ToString();
                tea= new Teacher { Id = teacherId, Name = "wang",Sex=Sex.Girl };
                rev = conn.Execute(sql, tea);

                sql = "insert into Student(Id,Name,Tid) values(@Id,@Name,@Tid)";
                stu = new Student { Id = Guid.NewGuid().ToString(), Name = "wang", Tid=teacherId };
                rev = conn.Execute(sql, stu);

                sql = "insert into Student(Id,Name,Tid) values(@Id,@Name,@Tid)";
                stu = new Student { Id = Guid.NewGuid().ToString(), Name = "hao", Tid=teacherId};
                rev = conn.Execute(sql, stu);

                //常规查询-一行结果对应一个结果集
                sql = "select * from Teacher";
                var result = conn.Query<Teacher>(sql).ToList();


                //一对多查询（一行结果叠加成一个结果集）
                sql = "select * from Teacher left join Student on Teacher.Id=Student.Tid";
                // Dapper splits each joined row at the second column named Id by default, so the
                // Teacher columns fill t and the Student columns fill s. Each row creates a new
                // Teacher, so two students give two Teacher objects holding one student each.
                var lst = conn.Query<Teacher, Student, Teacher>(sql, (t, s) => { if (t.Student == null)t.Student = new List<Student>(); t.Student.Add(s); return t; });



                //一对多查询（返回字典，由于列表经常会有重复数据，使用字典存放非重复数据，再转为列表返回）
                sql = "select * from Teacher left join Student on Teacher.Id=Student.Tid";
                // The dictionary, keyed by teacher Id, makes rows for the same teacher share one
                // object. For example, with two students the first row adds the teacher and the
                // second row finds it, so one Teacher ends up holding both students.
                Dictionary<string, Teacher> list2Dict = new Dictionary<string, Teacher>();
                var lst2 = conn.Query<Teacher, Student, Teacher>(sql,
                    (t, s) =>
                    {
                        Teacher teacherTemp;
                        if (!list2Dict.TryGetValue(t.Id, out teacherTemp))
                        {//字典中不存在果面这条数据
                            teacherTemp = t;
                            list2Dict.Add(teacherTemp.Id, teacherTemp);
                        }
                        if (teacherTemp.Student == null) teacherTemp.Student = new List<Student>();
                        teacherTemp.Student.Add(s);                      
                        // Query still yields one item per row, so lst2 holds two references to the
                        // same teacher, while list2Dict.Values holds each teacher once.
                        return teacherTemp;
                    }
                    );

                
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        sql = "delete from Student";
                        // Every command in this block is passed tran, because SqlClient refuses a
                        // command on a connection that has a pending transaction unless the
                        // command is enlisted in it.
                        rev = conn.Execute(sql, null, tran);                  
                        sql = "delete from Teacher";
                        rev = conn.Execute(sql, null, tran);

                        sql = "insert into Teacher(Id,Name) values(@Id,@Name)";
                        var id = Guid.NewGuid().ToString();
                        tea = new Teacher { Id = id, Name = "事务插入" };
                        rev = conn.Execute(sql, tea, tran);

                        // The throw always sends control to the catch, so the rollback undoes both
                        // deletes and this insert, leaving the rows inserted earlier in place.
                        throw new Exception("回滚测试");
                    }
                    catch
                    {
                        tran.Rollback();
                    }
                }
            }
            Console.WriteLine("OK");
            System.Threading.Thread.Sleep(1000);
        }
    }


    public class Teacher
    {
        /// <summary>
        /// Key and Ignore are Dapper.Contrib attributes for its generated CRUD SQL; the plain Query
        /// and Execute calls above map by column name and do not read them.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public string Id
        {
            get; set;
        }
        public string Name
        {
            get; set;
        }
        public Sex Sex
        {
            get; set;
        }
        public char  Level
        {
            get; set;
        }
        public int Age
        {
            get; set;
        }
        [Dapper.Contrib.Extensions.Ignore]
        public IList<Student> Student
        {
            get;set;
        }
    }
    public class Student
    {
        public string Id
        {
            get; set;
        }
        public string Tid
        {
            get; set;
        }
        public string Name
        {
            get; set;
        }
    }

    public struct StudentStruct
    {
        public string Id
        {
            get; set;
        }
        public string Tid
        {
            get; set;
        }
        public string Name
        {
            get; set;
        }
    }

    /// <summary>
    /// Dapper passes and reads an enum as its underlying integer, so a Sex column holds 0, 1 or 2.
    /// </summary>
    public enum Sex
    {
        None = 0,
        Boy = 1,
        Girl = 2
    }
}
