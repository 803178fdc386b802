/*
 * Fetches cover art for an album by searching Amazon's web service in the Music index with the
 * artist and title as keywords, asking only for image data. It saves the found small image as
 * Folder.jpg in the given directory. It reports progress through the engine's Say messages. It
 * returns true only when a file of at least 1024 bytes was saved. The web client and the service
 * proxy are disposed in the finally block on every path.
 */
namespace ZenroVex.Yamo.Core
{
	using System;
	using System.IO;
	using System.Net;
	using System.Web.Services.Protocols;

	public class AmazonMediaInformationProvider: IMediaInformationProvider
	{
		public AmazonMediaInformationProvider(Engine engine)
		{
			myEngine = engine;
		}

		public bool DownloadAlbumArt(string albumArtist, string albumTitle, string dirName)
		{
			// The keywords are the artist and the title joined by one space, so "Artist" and
			// "Album" become "Artist Album".
			string bothFields = albumArtist + " " + albumTitle;

			WebClient webClient = new WebClient();

			Amazon.ItemSearch itemSearch = new ZenroVex.Yamo.Core.Amazon.ItemSearch();
			itemSearch.AWSAccessKeyId = "YOUR_AWS_ACCESS_KEY_ID";
			Amazon.ItemSearchRequest request = new ZenroVex.Yamo.Core.Amazon.ItemSearchRequest();
			request.SearchIndex = "Music";
			request.ResponseGroup = new string[] { "Images" };
			request.Keywords = bothFields;
			itemSearch.Request = new Amazon.ItemSearchRequest[]{request};

			Amazon.AWSECommerceService awsService = new ZenroVex.Yamo.Core.Amazon.AWSECommerceService();

			string imageUrl = "";
			
			try
			{
				Amazon.ItemSearchResponse results = awsService.ItemSearch(itemSearch);
				try
				{
					// Each later match overwrites imageUrl, so the last item with a SmallImage
					// supplies the URL. The URL stays empty if no item has one.
					foreach(Amazon.Items itemList in results.Items)
					{
						foreach(Amazon.Item item in itemList.Item)
						{
							if(item.SmallImage != null)
							{
								imageUrl = item.SmallImage.URL;
							}
						}
					}
				}
				catch(Exception)
				{
					// Any failure while reading the results, such as a null Items list, counts as
					// no art found.
					return false;
				}

				if(imageUrl != "")
				{
					myEngine.Say("Downloading...");
					webClient.DownloadFile(imageUrl, dirName + "/Folder.jpg");
					FileInfo fi = new FileInfo(dirName + "/Folder.jpg");
					// A download under 1024 bytes is not kept as cover art, so the file is deleted
					// and no small Folder.jpg is left behind.
					if(fi.Length < 1024)
					{
						File.Delete(dirName + "/Folder.jpg");
						return false;
					}
					else
					{
						myEngine.Say("Downloaded.");
						return true;
					}
				}
			}
			catch(SoapException)
			{
			}
			catch(WebException e)
			{
				// A 503 status is detected by searching the exception text.
				if (e.ToString().Contains("503"))
					myEngine.Say("Service temporarily unavailable");
				return false;
			}
			finally
			{
				webClient.Dispose();
				awsService.Dispose();
			}
			
			// Reached when no image URL was found or the service raised a SOAP fault.
			return false;
		}

		public override string ToString()
		{
			// Matches the key under which the engine registers this provider.
			return "Amazon";
		}

		private Engine myEngine;
	}
}
