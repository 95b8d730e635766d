/*
 * Reads, searches and writes rows of the [File] table as File objects, and keeps the full ordered
 * list in a static Hashtable keyed by the Context's DbConnectString. FileDatas(context) fills that
 * cache on first use for each connection string, and GetFileDataByID scans it. The keyword-search
 * overload queries the database every time and does not touch the cache. Rows from both queries
 * are turned into File objects by GetFileData. AddFile, UpdateFile and DeleteFile require a
 * Context with a Transaction, and after writing they call ReLoad, which empties the cache for
 * every connection string and rebuilds it for the current one.
 */
using System;
using Salary.Common.Context;
using System.Collections;
using System.Data;

namespace Salary.Rule.Common
{
    /// <summary>
    /// FileDataAccess 的摘要说明。
    /// </summary>
    public class FileDataAccess
    {
      /// <summary>
      /// Maps a DbConnectString to the File[] loaded for it. The table is static, so every caller
      /// in the process shares it.
      /// </summary>
      private static Hashtable htFileDatas = new Hashtable();

    #region 模块初始化
    public FileDataAccess()
    {
    }
    #endregion

    #region  本类自定义

    /// <summary>
    /// 更新所有的公文资料到哈希表中。
    /// </summary>
    /// <remarks>
    /// 当数据库中信息修改时，调用此函数。
    /// </remarks>
    /// <returns>输出所有公文资料列表</returns>
    public static File[]  ReLoad(Context context)
    { 
      // Clear drops the cached arrays for every connection string, not only this context's. Only
      // the current one is rebuilt here; the others are reloaded on their next FileDatas call.
      htFileDatas.Clear();
      return FileDatas(context);
    }

    /// <summary>
    /// 得到数据中文公文资料列表。
    /// </summary>
    /// <param name="context">数据库连接</param>
    /// <returns>文公文资料列表。</returns>
    public static File[] FileDatas(Context context) 
    {
            // A cache hit returns the very array instance stored earlier, so every caller sees the
            // same File objects, including any changes another caller made to them.
            if (htFileDatas.ContainsKey(context.db.DbConnectString))
            {
                return (File[])htFileDatas[context.db.DbConnectString];
            }
            else
            {
                ArrayList _lst = new ArrayList();
                // Because of select *, GetFileData reads fields by column position, so the table's
                // column order must match the positions it uses.
                context.ExecuteReader("select * from [File] order by file_num, file_department, file_accepter");

                while (context.Reader.Read())
                {
                    File d = GetFileData(context.Reader);
                    _lst.Add(d);
                }
                // The reader is closed before the array is cached, so Context.Reader is free for
                // the next query on this context.
                context.Reader.Close();

                // ToArray with the element type builds a real File[], which the cast then accepts.
                // An untyped ToArray would give object[] and the cast would fail.
                File[] _fds = (File[])_lst.ToArray(Type.GetType("Salary.Rule.File"));
                // The array is cached only after all rows were read. If reading throws, nothing is
                // stored and the next call queries again.
                htFileDatas[context.db.DbConnectString] = _fds;

                return _fds;
            }

    }

    /// <summary>
    /// Searches four text columns for a substring and returns the matches ordered by file_num. The
    /// result is neither cached nor taken from the cache.
    /// </summary>
    public static File[] FileDatas(string file_key, Context context)
    {
            string sql = "select * from [File] where file_department like {0} or file_accepter like{1} or keyword like {2} or file_name like {3} order by file_num";
            // The key is wrapped in % wildcards before DBString. For example, "tax" becomes
            // "%tax%", and an empty key becomes "%%", which matches any non-null value.
            string p = context.db.DBString("%" + file_key + "%");
            // The one formatted pattern fills all four placeholders, so a row matches when any of
            // department, accepter, keyword or name contains the key.
            sql = string.Format(sql, p, p, p, p);

            ArrayList _lst = new ArrayList();
            context.ExecuteReader(sql);

            while (context.Reader.Read())
            {
                File d = GetFileData(context.Reader);
                _lst.Add(d);
            }
            context.Reader.Close();

            File[] _fds = (File[])_lst.ToArray(Type.GetType("Salary.Rule.File"));

            return _fds;
       
    }

    /// <summary>
    /// 通过标识符查找指定的公文。
    /// </summary>
    /// <param name="id">公文标识符</param>
    /// <param name="context">数据库连接</param>
    /// <returns>返回指定的公文或为空对象。</returns>
    public static File GetFileDataByID(Guid id, Context context) 
    {
            // An empty Guid returns null at once without loading the cache or touching the
            // database.
            if (id == Guid.Empty)
                return null;

            // On a cache miss this loads the whole table first.
            File[] allfds = FileDatas(context);

            File fd = null;
            // This is a linear scan of the cached array that stops at the first matching ID. If
            // nothing matches, fd stays null.
            for (int i = 0; i < allfds.Length; i++)
            {
                if (allfds[i].ID == id)
                {
                    fd = allfds[i];
                    break;
                }
            }
            return fd;
     }


    /// <summary>
    /// 得到数据库中当前记录的公文资料。
    /// </summary>
    /// <param name="reader">数据集</param>
    /// <returns>公文资料。</returns>
    private static File GetFileData(IDataReader reader) 
    {
            // Column 0 is read as text and parsed into a Guid, so it must hold a GUID string;
            // other text makes the Guid constructor throw.
            File filedata = new File(new Guid(reader.GetString(0)));
            // NULL text columns become "" here and below, so the string properties of loaded files
            // are never null.
            if (reader.IsDBNull(1))
                filedata.FileName = "";
            else
                filedata.FileName =  reader.GetString(1);

            if (reader.IsDBNull(2))
                filedata.FileNum =  "";
            else
                filedata.FileNum =  reader.GetString(2);
            if (reader.IsDBNull(3))
                filedata.FileDept =  "";
            else
                filedata.FileDept =  reader.GetString(3);

            if (reader.IsDBNull(4))
                filedata.FileAccepter =  "";
            else
                filedata.FileAccepter =  reader.GetString(4);

            // Column 5 is read without a null check and stored as DateTime.ToString() text, so its
            // format follows the current culture.
            filedata.FileDate =  reader.GetDateTime(5).ToString();

            if (reader.IsDBNull(6))
                filedata.KeyWord = "";
            else
                filedata.KeyWord =  reader.GetString(6);

            if (reader.IsDBNull(7))
                filedata.FileDir =  "";
            else
                filedata.FileDir =  reader.GetString(7);

            return filedata;
     
    }

    /// <summary>
    /// 删除记录。
    /// </summary>
    /// <param name="_filedata">公文数据</param>
    /// <param name="context">连接数据库的事务</param>
    public static void DeleteFile(File _filedata, Context context) 
    {
        // The transaction check comes before the null check, so a context without a Transaction
        // throws even when the file is null.
        if (context.Transaction == null)
            throw new ArgumentException("执行此命令必须提供支持事务的数据库联接");

        // A null file or one with an empty ID is ignored without any database call.
        if ( _filedata == null || _filedata.ID == Guid.Empty)
            return;

        context.ExecuteNonQuery(string.Format("delete from [File] where file_id={0}",
            context.db.DBString(_filedata.ID)));

        // Rebuilds the cache so that later FileDatas and GetFileDataByID calls no longer return
        // the deleted file.
        ReLoad(context);

    }

    /// <summary>
    /// 增加公文表中的记录。
    /// </summary>
    /// <param name="_filedata">公文数据</param>
    /// <param name="context">连接数据库的事务</param>
    public static void AddFile(File _filedata, Context context) 
    {
        if (context.Transaction == null)
            throw new ArgumentException("执行此命令必须提供支持事务的数据库连接");

        if (_filedata == null) return;
        // A fresh ID always replaces whatever ID the caller's object had, and it is set before the
        // insert, so the caller can read the new key afterwards.
        _filedata.ID = Guid.NewGuid();

        // The column list and the placeholders are in the same order: {0} is file_id and {7} is
        // file_dir. Every value goes through DBString before it is placed into the SQL text.
        context.ExecuteNonQuery(string.Format("insert into [File] ([file_id], file_name, file_num, file_department, file_accepter, file_date, keyword, file_dir) values ({0}, {1}, {2},{3},{4},{5},{6},{7})",
                                context.db.DBString(_filedata.ID), context.db.DBString(_filedata.FileName), context.db.DBString(_filedata.FileNum),
                                context.db.DBString(_filedata.FileDept),
                                context.db.DBString(_filedata.FileAccepter), context.db.DBString(_filedata.FileDate),
                                context.db.DBString(_filedata.KeyWord), context.db.DBString(_filedata.FileDir)));
        ReLoad(context); 
    }

    /// <summary>
    /// 修改公文记录。
    /// </summary>
    /// <param name="_filedata">公文数据</param>
    /// <param name="context">连接数据库的事务</param>
    public static void UpdateFile(File _filedata, Context context) 
    {

        if (context.Transaction == null)
            throw new ArgumentException("执行此命令必须提供支持事务的数据库连接");

        if (_filedata == null) return;

        // The ID fills {7} in the WHERE clause and is therefore the last format argument. An ID
        // with no matching row updates nothing, and the affected-row count is not checked.
        string sql = "update  [File] set [file_name]={0}, file_num={1}, file_department={2}, file_accepter={3}, file_date={4}, keyword={5}, file_dir={6} where [file_id]={7}";

        sql = string.Format(sql, context.db.DBString(_filedata.FileName), context.db.DBString(_filedata.FileNum),
                            context.db.DBString(_filedata.FileDept),
                            context.db.DBString(_filedata.FileAccepter), context.db.DBString(_filedata.FileDate),
                            context.db.DBString(_filedata.KeyWord),
                            context.db.DBString(_filedata.FileDir), context.db.DBString(_filedata.ID));

        context.ExecuteNonQuery(sql);
        // Rebuilds the cache so that the updated values are what later lookups return.
        ReLoad(context); 
    }
    #endregion

  }
}
