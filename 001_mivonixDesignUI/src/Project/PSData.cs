/*
 * Data holders: a project ID with an untyped button list, and buttons with position, type and
 * three macro IDs defaulting to -1.
 */
using System.Collections;

namespace PS
{
	public class PSData
	{
	   public int projectID;
		public ArrayList btnList;
		public PSData ()
		{
		}
	}
	
	public class PSButton
	{
		
		 public int marcoIDDown=-1;
		 public int marcoIDLong=-1;
		 public int marcoIDUp=-1;
		 
		 public int x;
		 public int y;
		 public int type;
		public PSButton ()
		{
		}
	}
}
