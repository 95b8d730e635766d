/*
 * A list of Batch objects matched by ID through Find; GetAllBatch uses it to return the listing of
 * every batch.
 */
namespace Salary.DataModi.Batch
{
	using Salary.Common.Expression;
	using Salary.Common.Data;
	using System.Collections;

	/// <summary>
	/// BatchList 的摘要说明。
	/// </summary>
	public class BatchList:CollectionBase
	{
		public BatchList()
		{
		}
		public Batch this[int index]
		{
			get{return (Batch)List[index];}
			set{List[index] = value;}
		}
		/// <summary>
		/// Returns the index of the first batch with the same ID, or of the first null entry when
		/// the argument is null. It returns -1 when nothing matches.
		/// </summary>
		public int Find(Batch batch)
		{
			for(int i=0;i<List.Count;i++)
			{
				if(batch==null && List[i]==null) return i;
				if(batch!=null && List[i]!=null && batch.ID == ((Batch)List[i]).ID) return i;	
			}
			return -1;
		}
		/// <summary>
		/// Returns the new index when the batch is added and 0 otherwise.
		/// </summary>
		public int Add(Batch batch)
		{
			if (Find(batch) < 0)
				return  List.Add(batch);
			else
				return 0;				
		}
		public void Remove ( Batch batch )
		{
			if(Find(batch)>=0)
				List.Remove(batch);
		}
		public void Insert ( int index , Batch batch)
		{

			if(Find(batch)<0)
				List.Insert(index , batch);
		}
	
	}
}
