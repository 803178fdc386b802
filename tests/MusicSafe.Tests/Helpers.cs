using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MusicSafe;
using SharePodLib;
using SharePodLib.Parsers.iTunesDB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MusicSafe.Tests
{
    /// <summary>
    /// A device folder named by IPOD_ROOT, loaded as the program's iPod, and a folder of music
    /// files on the computer.
    /// </summary>
    internal sealed class TestDevice : IDisposable
    {
        public readonly string Root;
        public readonly string Computer;
        private readonly List<Form> _forms = new List<Form>();

        public TestDevice()
        {
            string temp = Path.Combine(Path.GetTempPath(), "musicsafe-tests", Guid.NewGuid().ToString("N"));
            Root = Path.Combine(temp, "ipod");
            Computer = Path.Combine(temp, "computer");
            Directory.CreateDirectory(Path.Combine(Root, "iPod_Control"));
            Directory.CreateDirectory(Computer);
            Environment.SetEnvironmentVariable("IPOD_ROOT", Root);
            Program._iPod = IPod.GetConnectedIPod();
        }

        public Track AddTrack(string title, string artist, string album, int seconds = 2)
        {
            return Program._iPod.Tracks.Add(new NewTrack
            {
                FilePath = Mp3.Write(Computer, title, artist, album, seconds),
                Title = title, Artist = artist, Album = album, Length = (uint)seconds * 1000
            });
        }

        public MainForm OpenMainForm()
        {
            Program._iPod.SaveChanges();
            MainForm form = new MainForm();
            _forms.Add(form);
            using (new Dialogs("Continue"))
                form.Show();
            return form;
        }

        public void Dispose()
        {
            foreach (Form form in _forms)
                form.Dispose();
            if (MainForm.splashScreen != null)
                MainForm.splashScreen.Dispose();
            Environment.SetEnvironmentVariable("IPOD_ROOT", null);
            Program._iPod = null;
            Directory.Delete(Path.GetDirectoryName(Root), true);
        }
    }

    /// <summary>
    /// While it lives, answers each modal dialog that has a button with one of the given texts by
    /// clicking it, and records what each dialog said.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        private readonly Timer _timer = new Timer { Interval = 50 };

        public Dialogs(params string[] answers)
        {
            _timer.Tick += delegate
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    Button button = Controls(form).OfType<Button>().FirstOrDefault(b => answers.Contains(b.Text.Replace("&", "")));
                    if (!form.Modal || button == null || !_answered.Add(form))
                        continue;
                    FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Seen.Add(message != null ? (string)message.GetValue(form) : string.Join(" ", Controls(form).Where(c => c is Label || c is TextBox).Select(c => c.Text)));
                    form.BeginInvoke((MethodInvoker)button.PerformClick);
                }
            };
            _timer.Start();
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                    yield return grandChild;
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }

    /// <summary>
    /// The album-art service stand-in on 127.0.0.1, with one cover in its catalog and the update
    /// page's file beside it, and the library's service address and the program's update page
    /// pointed at it (the test host reads no program config).
    /// </summary>
    internal sealed class CoverService : IDisposable
    {
        private const int Port = 8732;
        public readonly string Cover;
        public readonly string VersionPage;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "musicsafe-tests", Guid.NewGuid().ToString("N"));
        private readonly AlbumArtService.AlbumArtServer _server;

        public CoverService()
        {
            string catalog = Path.Combine(_folder, "catalog");
            Directory.CreateDirectory(catalog);
            Cover = Path.Combine(catalog, "The Testers - Blank Album.jpg");
            Mp3.WriteCover(Cover);
            VersionPage = Path.Combine(_folder, "msversion.html");
            ZenroVex.Yamo.Core.Properties.Settings.Default["ZenroVex_Yamo_Core_Amazon_AWSECommerceService"] =
                "http://127.0.0.1:" + Port + "/onca/soap?Service=AWSECommerceService";
            Properties.Settings.Default["VersionCheckUrl"] = "http://127.0.0.1:" + Port + "/msversion.html";
            _server = new AlbumArtService.AlbumArtServer(Port, catalog);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }
    }

    internal static class Ui
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Any).GetValue(target);
        }

        /// <summary>
        /// Calls a handler or method of the form as its control would.
        /// </summary>
        public static void Call(object target, string method, params object[] args)
        {
            MethodInfo info = target.GetType().GetMethod(method, Any);
            if (args.Length == 0 && info.GetParameters().Length == 2)
                args = new object[] { null, EventArgs.Empty };
            try
            {
                info.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Clicks the form's button with that text.
        /// </summary>
        public static void Click(Form form, string text)
        {
            Button button = form.Controls.OfType<Button>().Single(b => b.Text == text);
            typeof(Button).GetMethod("OnClick", Any).Invoke(button, new object[] { EventArgs.Empty });
        }

        public static string[] Texts(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        public static void Select(ListView list, params int[] indexes)
        {
            foreach (ListViewItem item in list.Items)
                item.Selected = indexes.Contains(item.Index);
        }

        /// <summary>
        /// Runs the program's start in an application domain of its own, as a fresh start, so
        /// that what it leaves behind (Application.Exit) ends with that domain. Returns what the
        /// dialogs it answered said.
        /// </summary>
        public static string[] StartInOwnDomain(params string[] answers)
        {
            AppDomain domain = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("answers", answers);
                domain.DoCallBack(delegate
                {
                    using (Dialogs dialogs = new Dialogs((string[])AppDomain.CurrentDomain.GetData("answers")))
                    {
                        typeof(MainForm).Assembly.GetType("MusicSafe.Program")
                            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                        AppDomain.CurrentDomain.SetData("seen", dialogs.Seen.ToArray());
                    }
                    foreach (Form form in new ArrayList(Application.OpenForms))
                        form.Dispose();
                });
                return (string[])domain.GetData("seen");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs the UI thread's messages until the condition holds, for at most ten seconds.
        /// </summary>
        public static void PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }

    internal static class Mp3
    {
        /// <summary>
        /// A tagged MP3 of silent frames (MPEG-1 Layer III, 128 kbit/s, 44.1 kHz) about that many
        /// seconds long.
        /// </summary>
        public static string Write(string folder, string title, string artist, string album, int seconds)
        {
            string path = Path.Combine(folder, title + ".mp3");
            byte[] frame = new byte[417];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
            using (FileStream stream = File.Create(path))
                for (int i = 0; i < seconds * 39; i++)
                    stream.Write(frame, 0, frame.Length);
            using (TagLib.File file = TagLib.File.Create(path))
            {
                file.Tag.Title = title;
                file.Tag.Performers = new[] { artist };
                file.Tag.Album = album;
                file.Tag.Track = 1;
                file.Save();
            }
            return path;
        }

        /// <summary>
        /// A plain one-colour JPEG cover, over the 1024 bytes the provider asks for.
        /// </summary>
        public static void WriteCover(string path)
        {
            using (Bitmap bitmap = new Bitmap(300, 300))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.SteelBlue);
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }
    }
}
