using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using SharePodLib;
using Microsoft.VisualBasic.Compatibility.VB6;
using Microsoft.DirectX.AudioVideoPlayback;
using System.Web;
using System.Drawing.Imaging;
using Manco.Licensing;
using MusicSafe.HelperForms;

namespace MusicSafe
{
	public partial class MainForm : System.Windows.Forms.Form, ILicenseKeyProvider
	{
        /// <summary>
        /// Members take the values 0 to 3 in declaration order, so reordering or inserting members
        /// changes those values.
        /// </summary>
        private enum BackupOrder 
        { 
            Album,
            Artist, 
            Playlists,
            EntireIpod
        };

        /// <summary>
        /// Song is 0, Artist 1 and Album 2; any code relying on these numbers breaks if the order
        /// changes.
        /// </summary>
        private enum ColumnLabels 
        { 
            Song,
            Artist, 
            Album
        };

        /// <summary>
        /// Public and static, so one value is shared by every form and can be changed at run time.
        /// </summary>
        public static int NumTracksForEval = 25;

		/// <summary>
		/// A collection that stores your fonts.
		/// </summary>
		static System.Drawing.Text.PrivateFontCollection fontCollection = new System.Drawing.Text.PrivateFontCollection();
		
		/// <summary>
		/// A brush to draw the text.
		/// </summary>
		static System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(Color.Black);
		static float x = 0;
		static float y = 2;

		/// <summary>
        /// Used to update the album art status
		/// </summary>
		public delegate void UpdateAlbumArtStatusDelegate(string status);
	}
}
