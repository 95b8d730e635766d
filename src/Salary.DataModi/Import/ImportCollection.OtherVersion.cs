/*
 * Holds Import definitions, compared by ID rather than by reference. Add returns -1 instead of
 * adding when an entry with the same ID already exists, and Remove drops only the first entry with
 * that ID.
 */
using System;
using System.Collections;

namespace Salary.DataModi.Import
{
	[Serializable]
	public class ImportCollection : System.Collections.CollectionBase
	{
		public ImportCollection()
		{
		}

 		public Import this[int index] 
		{ 
			get { return( (Import) List[index] ); } 
			set { List[index] = value; } 
		}

		public int Add(Import value) 
		{
			if(Contains(value))
				return -1;
			else
				return(List.Add(value)); 
		}

		public void Remove(Import obj)
		{
			for(int i=0;i<List.Count;i++)
			{
				if(((Import)this[i]).ID==obj.ID)
				{
					List.RemoveAt(i);
					break;
				}
			}
			
		}
		public bool Contains(Import value) 
		{
			 for(int i=0;i<this.Count;i++)
			{
				if(((Import)this[i]).ID==value.ID)
				{
					return true;
				}
			}
			return false;
 		}
	}
}
