/*
 * Models a database directory as an SDBFile that also holds a list of child SDBFile entries, with
 * adding, removal by FileID, bounds-checked indexing and a nested enumerator that walks the list
 * through that indexer.
 */
namespace SolvoTra.Protocol
{
	using System;
	using System.Collections;

	/// <summary>
	/// Directory in data base.
	/// </summary>
	[Serializable]
	public class SDBDirectory : SDBFile, IEnumerable 
	{
		#region Class variables
		private ArrayList m_Files;
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public SDBDirectory(long p_DirectoryID, string p_Name, long p_ParentDirectoryID, SDBFile[] p_Files) :
			base(p_DirectoryID, p_Name, p_ParentDirectoryID)
		{
			// The array's elements are copied into a new list, so later changes to the array do
			// not affect the directory.
			m_Files = new ArrayList(p_Files);
		}

		public long DirectoryID
		{
			// Same value as the inherited m_FileID; a directory has no separate identifier.
			get{return m_FileID;}
		}
		public int FilesCount
		{
			get{return m_Files.Count;}
		}
		public SDBFile this[int index]
		{
			get 
			{
				if((index < 0)  ||  (index >= m_Files.Count))
				{
					throw new Exception("parameter out of bound.");
				}
				return (SDBFile)m_Files[index];
			}
		}

		public void AddFiles(SDBFile[] p_Files)
		{
			m_Files.AddRange(p_Files);
		}
		public void AddFile(SDBFile p_File)
		{
			m_Files.Add(p_File);
		}
		/// <summary>
		/// Removes only the first entry with a matching FileID and reports whether one was found;
		/// the search ends before Remove, so the list is not changed inside the foreach.
		/// </summary>
		public bool RemoveFile(long FileID)
		{
			SDBFile file = null;
			foreach(SDBFile entry in m_Files)
			{
				if(entry.FileID == FileID)
				{
					file = entry;
					break;
				}
			}

			if(file != null)
			{
				m_Files.Remove(file);
				return true;
			}
			return false;
		}

		#region IEnumerable members
		public override string ToString()
		{
			return m_Name;
		}
		public IEnumerator GetEnumerator()
		{
			return new SDBDirectoryEnumerator(this);
		}
		#endregion

		#region SDBDirectoryEnumerator class
		public class SDBDirectoryEnumerator : IEnumerator
		{
			private int m_index;
			private SDBDirectory m_SDBDirectory;

			public SDBDirectoryEnumerator(SDBDirectory p_SDBDirectory)
			{
				m_index = -1;
				m_SDBDirectory = p_SDBDirectory;
			}

			#region IEnumerator members
			public void Reset()
			{
				m_index = -1;
			}
			public Object Current
			{
				get{return m_SDBDirectory[m_index];}
			}
			/// <summary>
			/// Reads FilesCount on each call, so entries added during enumeration are visited too;
			/// Current before the first MoveNext uses index -1 and the indexer throws.
			/// </summary>
			public bool MoveNext()
			{
				if(m_index < m_SDBDirectory.FilesCount-1)
				{
					m_index++;
					return true;
				}
				else
					return false;
			}
			#endregion
		}//SDBDirectoryEnumerator
		#endregion
	}
}
