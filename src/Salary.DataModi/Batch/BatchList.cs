/*
 * Holds Batch objects kept unique by ID, with Find locating an entry and Add, Remove and Insert
 * each consulting Find first.
 */
using System.Collections ;
using Salary.Common.Context;
using Fetch.Common;


namespace Salary.DataModi.Batch
{
    /// <summary>
    /// Batch类的集合对象
    /// </summary>
    public class BatchList : CollectionBase
    {
        public BatchList()
        {
        }
        public Batch this[int index]
        {
            get{return(Batch)List[index];}
            set{List[index] = value;}
        }
        //查找
        public int Find(Batch batch)
        {
            // A null argument matches only a null entry; otherwise entries match on equal ID, so
            // two instances with the same ID count as one. Returns -1 when nothing matches.
            int iter;
            for(iter=0;iter<List.Count;iter++)
            {
                if(batch == null && List[iter]==null)
                    return iter;
                else
                {
                    if(batch == null || List[iter]==null)
                    {
                        continue;
                    }
                    else
                    {
                        if(batch.ID ==((Batch)List[iter]).ID)
                            return iter;
                    }
                }
            }
            return -1;
        }
        //增加对象
        public int Add(Batch batch)
        {
            // Returns the new index, or 0 when a batch with the same ID is already present.
            if(Find(batch) < 0 )
                return List.Add(batch);
            else
                return 0;
        }
        //删除对象
        public void Remove(Batch batch)
        {
            if(Find(batch)>=0)
                List.Remove(batch);
        }
        //将batch按照指定位置插入
        public void Insert(int index,Batch batch)
        {
            // Nothing is inserted when a batch with the same ID is already present, and index is
            // passed straight to the underlying list.
            if(Find(batch) < 0 )
                List.Insert(index,batch);
        }

    }
}
