// Stand-in for SQLite.Net-PCL, which no package registry serves: only the types and members that
// src/ calls, handing the real work on to sqlite-net-pcl (SQLite.SQLiteConnection).
using System;
using System.Linq;
using System.Reflection;

namespace SQLite.Net.Interop
{
    /// <summary>The native SQLite binding a connection runs on.</summary>
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    /// <summary>sqlite-net-pcl loads its own native library, so the platform carries nothing.</summary>
    public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        public MaxLengthAttribute(int length)
        {
            Value = length;
        }

        public int Value { get; private set; }
    }
}

namespace SQLite.Net
{
    /// <summary>
    /// A sqlite-net connection. sqlite-net reads only its own attributes, so CreateTable maps the
    /// key from the SQLite.Net ones: the property named ID marked PrimaryKey (and AutoIncrement).
    /// </summary>
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(SQLite.Net.Interop.ISQLitePlatform sqlitePlatform, string databasePath)
            : base(databasePath)
        {
        }

        public new CreateTableResult CreateTable<T>(CreateFlags createFlags = CreateFlags.None)
        {
            PropertyInfo oChave = typeof(T).GetProperty("ID");

            if (oChave != null && oChave.GetCustomAttributes<SQLite.Net.Attributes.PrimaryKeyAttribute>().Any())
            {
                createFlags |= CreateFlags.ImplicitPK;

                if (oChave.GetCustomAttributes<SQLite.Net.Attributes.AutoIncrementAttribute>().Any())
                {
                    createFlags |= CreateFlags.AutoIncPK;
                }
            }

            return base.CreateTable<T>(createFlags);
        }
    }
}
