/*
 * Holds shared state for the server as public fields with no behaviour: the worker thread and its
 * start delegate, an open FileStream, paths and the config file name with its last write time,
 * database sizes and timeout, run-state flags, export and import option flags, the logger, the
 * tray icon, the CSCImpExpNET instance and a list of sync times. Every field except SyncTidspkt
 * starts at its default value until other code sets it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using SCImpExpNET;

namespace SCPartner
{
	internal class SCPServerData
	{
		public ThreadStart dbwStart;
		public Thread dbworker;
		public System.IO.FileStream ExclFileHndl;
		public String SCP_VersionId;
		public String CurrentPath;
		public String confFileName;
		public String DatabasePath;
		public String MelrefenLMName;
		public String SkaffeVarenr;
		public int numfiles;
		public int numpages;
		public int numovfpages;
		public int dbTimeout;
		public int DelayedLogin;
		public bool ShuttingDown;
		public bool db_open;
		public int db_reopen;
		public bool Started;
		public bool SyncPause;
		public bool rdm_multitaf;
		public bool AvbrytRutine;
		public bool RequireQualityControl;
		public bool eksporter_autofakt_varer_service;
		public bool eksporter_autofakt_varer_prosjekt;
		public bool eksporter_fakturanotat;
		public bool EksportLagerBeholdning;
		public bool EksportLagerBareHHVare;
		public bool EksportPrisbokBareNyeVarer;
		public bool IkkeImporterPakksedler;
		public bool IkkeHovedordreHvisJobbliste;
		public bool IkkeSkjemaTilPdfHvisManglerSignatur;
		public bool PersonalplanSynkroniser;
		public bool SeBareEgneTimer;
		public int varekalkpristyp;
		public ushort ScheduleSyncStartDate;
		public int WorkMode;
		public short BestForslagOrdre;
		public short BestForslagLager;
		public int LastHHExpId;
		public bool LastHHExpIdSave;
		public ServerLogger logger;
		public String CurrentTask;
		public String CurrentId;
		public DateTime confLastWriteTime;
		public SCPartnerServerConfiguration config;

		public NotifyIcon notifyIcon;

		public CSCImpExpNET SCI;

		/// <summary>
		/// Readonly fixes only the list reference; its entries can still be added or removed.
		/// </summary>
		public readonly List<SyncTime> SyncTidspkt = new List<SyncTime>();
	};

	// End Of File <SCPServerData.cs>
}
