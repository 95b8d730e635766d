/*
 * Maps ParameterInstance objects to the ParameterInstance table. It searches by instance ID or by
 * owning Parameter, and updates, inserts and deletes with SQL text built from context.db.DBString
 * values. Searches read the shared context.Reader row by row through LoadFromReader and close it
 * when done. The parameter searches attach the given Parameter to each instance before loading the
 * row. New rows take their integer ID from MAXID, one above the current maximum instance_id.
 */
using System;
using System.Collections;
using System.Data;

using Fetch.Common;
using Fetch.DatabaseAccess;

using Salary.Common.Context; 
using Salary.Common.Time;
using Salary.Rule.Common;
using Salary.Common.Field;
using Salary.Common.Expression;

namespace Salary.Rule.Parameter
{
	public class ParameterInstanceDataAccess
	{
		#region 默认构造函数
		static ParameterInstanceDataAccess()
		{
		}
		#endregion

		#region 生成池中最大的标识

		/// <summary>
		/// 生成池中最大的标识
		/// </summary>
		/// <returns>返回生成池中最大的标识</returns>
		private static int MAXID(Context context)
		{
			// 如果插入池中元素，那么可以生成一个新的标识
			object maxid = context.ExecuteScalar( "select max(instance_id) from ParameterInstance" );

			if( maxid is System.DBNull )
			{
				return 1;
			}
			else
			{
				// Unboxing needs an int scalar. Example: a maximum of 7 gives 8, and an empty
				// table gives 1.
				int MaxRowId = (int)maxid;

				return ( MaxRowId + 1 );
			}
		}
		#endregion

		#region 实例化函数

		/// <summary>
		/// 实例化参数
		/// </summary>
		/// <param name="parameter">实例化后的参数</param>
		/// <param name="idr">待实例化的数据库读取器</param>
		private static void LoadFromReader( ParameterInstance parameter , IDataReader idr , Context context )
		{
			//实例化ID
			parameter.ID = (int)idr.GetValue(0);

			//实例化公式ID
			parameter.ParameterID = (int)idr.GetValue(1);

			//实例化名称
			if (idr.IsDBNull(2))parameter.Name = "";
			else 	parameter.Name = idr.GetString(2).Trim();

			//实例化临建表
			if (idr.IsDBNull(4))parameter.TblName = "";
			else	parameter.TblName = idr.GetString(4).Trim();

			//实例化开始日期
			if (idr.IsDBNull(5))parameter.Bgn_Date =TimeController.CurrentDate(context);
			else	parameter.Bgn_Date = idr.GetDateTime(5);

			//实例化结束日期
			if (idr.IsDBNull(6))parameter.End_Date =TimeController.MaxDate();
			else	parameter.End_Date = idr.GetDateTime(6);

			//实例化投产日期
			if (idr.IsDBNull(7))parameter.Implement_Date =TimeController.CurrentDate(context);
			else	parameter.Implement_Date = idr.GetDateTime(7);

			//实例化停产日期
			if (idr.IsDBNull(8))parameter.Disable_Date =TimeController.MaxDate();
			else	parameter.Disable_Date = idr.GetDateTime(8);
		}

		#endregion
		#region ParameterInstanceDataAccess

		/// <summary>
		/// 根据参数实例的ID查询数据库，然后生成有关的参数实例。
		/// </summary>
		/// <param name="id">参数实例的ID</param>
		/// <param name="context">目标数据源</param>
		/// <returns>得到的参数实例</returns>
		public static ParameterInstance SearchByID(int id ,Context context)
		{
			ParameterInstance parameterInstance = new ParameterInstance();
			// The integer ID is appended as text. A missing row returns null after the reader is
			// closed.
			context.ExecuteReader("select * from ParameterInstance where instance_id=" +id.ToString() );

			IDataReader idr = context.Reader;

			if (idr.Read())
			{
				LoadFromReader(parameterInstance, idr, context);
				idr.Close();
			
				return parameterInstance;
			}
			else
			{
				idr.Close();
				return null;
			}
		}
        public static ParameterInstance SearchFirstByParameter(Salary.Rule.Parameter.Parameter parameter, Context context)
        {
            ParameterInstance instance = new ParameterInstance();
            // Sorted by latest disable date and then latest end date, so the first row read is the
            // most recent version.
            context.ExecuteReader("select * from ParameterInstance where parameter_id=" + parameter.ID.ToString()
                + " order by disable_date desc,end_date desc");
            // The given Parameter object is attached directly rather than reloaded, so the
            // returned instance shares the caller's object.
            instance._Parameter = parameter;
            IDataReader reader = context.Reader;
            if (reader.Read())
            {
                LoadFromReader(instance, reader, context);
                reader.Close();
                return instance;
            }
            else
            {
                reader.Close();
                return null;
            }
        }
        public static ParameterInstance[] SearchByParameter(Salary.Rule.Parameter.Parameter parameter, Context context)
        {
            // Each row is loaded straight from context.Reader. A parameter with no rows gives an
            // empty array.
            context.ExecuteReader("Select * from ParameterInstance where parameter_id=" + parameter.ID
                + " order by disable_date desc,end_date desc");
            System.Collections.ArrayList instances = new ArrayList();
            while (context.Reader.Read())
            {
                ParameterInstance instance = new ParameterInstance();
                instance._Parameter = parameter;
                LoadFromReader(instance, context.Reader, context);
                instances.Add(instance);
            }
            context.Reader.Close();

            return (ParameterInstance[])instances.ToArray(System.Type.GetType("Salary.Rule.Parameter.ParameterInstance"));
        }
        public static ParameterInstance[] SearchByParameter(Salary.Rule.Parameter.Parameter parameter,TimeScope scope, Context context)
        {
            // TimeScope adds the table's date and version filters ahead of the same ordering.
            context.ExecuteReader("Select * from ParameterInstance where parameter_id=" + parameter.ID
                + " and " + scope.TableTimeString("ParameterInstance",context)
                + " and " + scope.TableVersionString("ParameterInstance",context)
                + " order by disable_date desc,end_date desc");
            System.Collections.ArrayList instances = new ArrayList();
            while (context.Reader.Read())
            {
                ParameterInstance instance = new ParameterInstance();
                instance._Parameter = parameter;
                LoadFromReader(instance, context.Reader, context);
                instances.Add(instance);
            }
            context.Reader.Close();

            return (ParameterInstance[])instances.ToArray(System.Type.GetType("Salary.Rule.Parameter.ParameterInstance"));
        }
		/// <summary>
		/// 在数据库中更新参数实例
		/// </summary>
		/// <param name="parameter">待更新的参数实例</param>
		/// <param name="context">存储参数实例的数据库</param>
		/// <returns>是否修改成功</returns>
		public static bool Update(ParameterInstance parameter, Context context)
		{
			// The command comes from context.GetCommand and runs directly. Success means at least
			// one row changed, so an ID with no matching row returns false.
			IDbCommand idc = context.GetCommand();
			idc.CommandText = string.Format
				(
				"update ParameterInstance set parameter_id={0},instance_name={1},instance_table={2},bgn_date={3},end_date={4},implement_date={5},disable_date={6} where instance_id={7}",
				context.db.DBString( parameter.ParameterID ),
				context.db.DBString( parameter.Name ) , 
				context.db.DBString( parameter.TblName ) , 
				context.db.DBString( parameter.Bgn_Date ) , 
				context.db.DBString( parameter.End_Date ) , 
				context.db.DBString( parameter.Implement_Date ) , 
				context.db.DBString( parameter.Disable_Date ) , 
				context.db.DBString( parameter.ID)
				);

			return idc.ExecuteNonQuery() > 0 ;
		}

		/// <summary>
		/// 在数据库中产生一个新的参数实例
		/// </summary>
		/// <param name="parameter">待插入的参数实例</param>
		/// <param name="context">存储参数实例的数据库</param>
		/// <returns>是否生成成功</returns>
		public static bool Insert (ParameterInstance parameter, Context context)
		{
			// The new ID is written onto the object before the insert runs, so the caller sees the
			// new key; the method then returns true.
			parameter.ID = MAXID(context);
			context.ExecuteNonQuery(string.Format
				(
					"insert into parameterInstance(instance_id,parameter_id,instance_name,instance_table,bgn_date,end_date,implement_date,disable_date)values({0},{1},{2},{3},{4},{5},{6},{7})",
					context.db.DBString( parameter.ID ),
					context.db.DBString( parameter.ParameterID ),
					context.db.DBString( parameter.Name ) , 
					context.db.DBString( parameter.TblName ) , 
					context.db.DBString( parameter.Bgn_Date ) , 
					context.db.DBString( parameter.End_Date ) , 
					context.db.DBString( parameter.Implement_Date ) , 
					context.db.DBString( parameter.Disable_Date )
				));

			return true ;
		}

		/// <summary>
		/// 从数据库中删除参数实例
		/// </summary>
		/// <param name="parameter">待删除的参数实例</param>
		/// <param name="context">存储参数实例的数据库</param>
		/// <returns>是否删除成功</returns>
		public static bool Delete (ParameterInstance parameter, Context context)
		{
			IDbCommand idc = context.GetCommand();
			// Deletes by integer ID and reports true whatever the row count.
			idc.CommandText = "Delete from ParameterInstance where instance_id=" + parameter.ID.ToString();
			idc.ExecuteNonQuery() ;
			return true ;
		}

		#endregion
	}
}
