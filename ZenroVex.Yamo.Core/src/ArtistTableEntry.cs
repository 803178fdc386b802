/*
 * Holds an artist's paging position and a details table whose keys ignore case. Paging starts at
 * page 0.
 */
using System.Collections;
using System.Collections.Specialized;

namespace ZenroVex.Yamo.Core
{
	internal class ArtistTableEntry
	{
		public ArtistTableEntry()
		{
			DetailsTable = CollectionsUtil.CreateCaseInsensitiveHashtable();
			NextPage = 0;
		}

		public string Artist;
		public int NextPage;
		public int TotalPages;
		public Hashtable DetailsTable;

	}
}
