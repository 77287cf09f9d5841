using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using CrtImplementationDetails;
using SCImpExpNET;

namespace SCPartner
{
	/// <summary>
	/// The tray server: reads the configuration, opens the order database and connects to SC in
	/// its database worker, and runs until "Avslutt" is chosen.
	/// </summary>
	internal static class SCPServer
	{
		internal static SCPServerData sd;

		[STAThread]
		public static void Main(string[] args)
		{
			sd = new SCPServerData();
			sd.CurrentPath = AppDomain.CurrentDomain.BaseDirectory;
			sd.confFileName = args.Length > 0 ? args[0] : Path.Combine(sd.CurrentPath, "SCPartner.xml");
			sd.config = new SCPartnerServerConfiguration();
			if (File.Exists(sd.confFileName))
			{
				using (FileStream fs = File.OpenRead(sd.confFileName))
					sd.config = (SCPartnerServerConfiguration)new XmlSerializer(typeof(SCPartnerServerConfiguration)).Deserialize(fs);
				sd.confLastWriteTime = File.GetLastWriteTime(sd.confFileName);
			}
			sd.DatabasePath = sd.config.MelrefenPath;
			sd.logger = new ServerLogger(Path.Combine(sd.CurrentPath, "log"), sd.config);
			ModuleUninitializer._ModuleUninitializer.AddHandler(OnExit);

			ContextMenuStrip menu = new ContextMenuStrip();
			menu.Items.Add("Avslutt", null, (s, e) => Application.ExitThread());
			sd.notifyIcon = new NotifyIcon();
			sd.notifyIcon.Icon = SystemIcons.Application;
			sd.notifyIcon.Text = "SCPartner";
			sd.notifyIcon.ContextMenuStrip = menu;
			sd.notifyIcon.Visible = true;

			sd.dbwStart = new ThreadStart(dbworker);
			sd.dbworker = new Thread(sd.dbwStart);
			sd.dbworker.Start();
			Application.Run();

			sd.ShuttingDown = true;
			sd.notifyIcon.Visible = false;
			sd.dbworker.Join();
		}

		/// <summary>
		/// Opens the order database, connects to SC and runs until the server shuts down.
		/// </summary>
		static void dbworker()
		{
			sd.db_open = Module1.d_open(sd.DatabasePath) == 0;
			sd.SCI = new CSCImpExpNET();
			string sc = sd.config.SCServerIP + ":" + sd.config.SCServerPort;
			if (sd.SCI.Connect(sd.config.SCServerIP, sd.config.SCServerPort))
				log(1, "Tilkoblet SC " + sc, "dbworker");
			else
				log(3, "Klarer ikke koble til SC " + sc, "dbworker");
			sd.Started = true;
			log(0, "SCPartner startet", "dbworker");
			while (!sd.ShuttingDown)
				Thread.Sleep(100);
		}

		/// <summary>
		/// Runs when the program exits: writes what the log holds and closes the order database.
		/// </summary>
		static void OnExit(object sender, EventArgs e)
		{
			sd.logger.flush();
			if (sd.db_open)
				Module1.d_close();
			sd.db_open = false;
		}

		public static void log(int type, string msg, string id)
		{
			sd.logger.LogAdd(DateTime.Now, type, id, msg);
		}
	}

	// End Of File <SCPServer.cs>
}
