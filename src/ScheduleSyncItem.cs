#pragma warning disable 108

using System;
using System.Runtime.InteropServices;
using SCImpExpNET;

internal partial class ScheduleSyncItem : IDisposable
	{
		/// <summary>
		/// Start and end records are raw 60-byte native buffers, zeroed in the constructor and
		/// freed only through Dispose.
		/// </summary>
		private unsafe ordpunktbelast* StartRec;

		private unsafe ordpunktbelast* SluttRec;

		private unsafe medarb* medarbeider;

		private unsafe uint* AktivDba;

		private unsafe uint* DeltakerDba;

		private unsafe uint* OldDeltakerDba;

		private unsafe uint* PunktDba;

		private bool OrdreFerdig;

		private bool EksportOk;

		private bool EndretFraMelrefen;

		private bool JobbHarEgenDeltakerliste;

		private bool SCOrdreErJobb;

		private int AnsattNr;

		private int OrdreNr;

		private string OrdreID;

		private string PunktNr;

		private unsafe void FreeRecords()
		{
			Module1.delete(StartRec);
			Module1.delete(SluttRec);
			Module1.delete(medarbeider);
			Module1.delete(AktivDba);
			Module1.delete(DeltakerDba);
			Module1.delete(OldDeltakerDba);
			Module1.delete(PunktDba);
		}

		/// <summary>
		/// Every buffer is allocated and zeroed here so FreeRecords can release all seven pointers
		/// without null checks.
		/// </summary>
		public unsafe ScheduleSyncItem()
		{
			ordpunktbelast* num = (ordpunktbelast*)Module1.@new(60u);
			this.StartRec = num;
			ordpunktbelast* num2 = (ordpunktbelast*)Module1.@new(60u);
			this.SluttRec = num2;
			medarb* num3 = (medarb*)Module1.@new(456u);
			this.medarbeider = num3;
			Module1.memset(this.StartRec, 0, 60u);
			Module1.memset(this.SluttRec, 0, 60u);
			Module1.memset(this.medarbeider, 0, 456u);
			uint* intPtr = (uint*)Module1.@new(4u);
			this.AktivDba = intPtr;
			intPtr = (uint*)Module1.@new(4u);
			this.DeltakerDba = intPtr;
			intPtr = (uint*)Module1.@new(4u);
			this.OldDeltakerDba = intPtr;
			intPtr = (uint*)Module1.@new(4u);
			this.PunktDba = intPtr;
			int* intPtr2 = (int*)this.AktivDba;
			*intPtr2 = 0;
			intPtr2 = (int*)this.DeltakerDba;
			*intPtr2 = 0;
			intPtr2 = (int*)this.OldDeltakerDba;
			*intPtr2 = 0;
			intPtr2 = (int*)this.PunktDba;
			*intPtr2 = 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool NeedExport()
		{
			bool flag = false;
			if (EksportOk)
			{
				// Offset 52 holds the schedule id copied in ReadFromSC; zero means the activity
				// has no id there yet, so it is exported even without a change flag.
				if (*(int*)((nint)StartRec + 52) == 0 || EndretFraMelrefen)
				{
					flag = true;
				}
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool MedarbErPPCUser(medarb* rm)
		{
			// True when bit 2 of the short at offset 258 is clear.
			return (*(short*)((nint)rm + 258) & 2) == 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool ReadFromSC(CSCSchedule schd)
		{
			string OrderNoextJobb = null;
			string[] array = null;
			// Description is copied into a 31-byte field starting at offset 17 of the start
			// record.
			Module1.ks(schd.Description, (sbyte*)((nint)StartRec + 17), 31);
			DateTime StartTime = schd.StartTime;
			*(ushort*)StartRec = Module1.lq(StartTime, (short*)((nint)StartRec + 2));
			StartTime = schd.EndTime;
			*(ushort*)SluttRec = Module1.lq(StartTime, (short*)((nint)SluttRec + 4));
			*(int*)((nint)StartRec + 52) = schd.ScheduleID;
			if (!string.IsNullOrEmpty(schd.ScheduleIDExt))
			{
				int* intPtr = (int*)((nint)StartRec + 56);
				*intPtr = int.Parse(schd.ScheduleIDExt);
			}
			schd.GetEmployeeIDExt(ref OrderNoextJobb);
			// The employee external id must be numeric; an empty or null value makes this throw.
			AnsattNr = int.Parse(OrderNoextJobb);
			SCOrdreErJobb = false;
			schd.GetAssignmentIDExt(ref OrderNoextJobb);
			// A value like "1234;5" means order 1234, point 5; a leading semicolon (index 0) falls
			// through to the plain-number branch and fails to parse.
			if (OrderNoextJobb.IndexOf(';') > 0)
			{
				array = OrderNoextJobb.Split(';');
				OrdreNr = int.Parse(array[0]);
				if (array.Length == 2)
				{
					PunktNr = array[1];
					// Only an exactly two-part value with a non-empty second part marks the order
					// as a job.
					SCOrdreErJobb = !string.IsNullOrEmpty(PunktNr);
				}
			}
			else if (!string.IsNullOrEmpty(OrderNoextJobb))
			{
				OrdreNr = int.Parse(OrderNoextJobb);
			}
			return true;
		}

		public unsafe void SlettAktivitet(int* res)
		{
			// Does nothing when an earlier step already failed or no activity record is known.
			if (*(int*)res == 0 && *(int*)AktivDba != 0)
			{
				*(int*)res = Module1.r_crset(AktivDba);
				if (*(int*)res == 0)
				{
					if (*(int*)PunktDba == 0 && Module1.r_findco(20230) == 0)
					{
						Module1.r_crget(PunktDba);
						// Finding the owner moves the current record, so the activity is made
						// current again before the next lookup.
						Module1.r_crset(AktivDba);
					}
					if (Module1.r_findco(20401) == 0)
					{
						Module1.r_crget(OldDeltakerDba);
						Module1.r_crset(AktivDba);
					}
					SlettAktivitetPost(res);
					// The old participant is removed only when it differs from the current one, so
					// a reassigned activity does not leave its previous participant behind.
					if (*(int*)res == 0 && *(int*)OldDeltakerDba != 0 && (*(int*)OldDeltakerDba != *(int*)DeltakerDba))
					{
						SlettDeltaker(OldDeltakerDba, res);
					}
				}
			}
		}

		/// <summary>
		/// Reads the activity at dba into StartRec, with the job that owns it and the employee of
		/// its participant.
		/// </summary>
		public unsafe int ReadFromMelrefen(uint dba)
		{
			*AktivDba = dba;
			int res = Module1.r_crset(AktivDba);
			if (res == 0)
			{
				res = Module1.r_recread(0x2892, StartRec);
			}
			if (res == 0)
			{
				EndretFraMelrefen = StartRec->endret != 0;
				if (Module1.r_findco(20230) == 0)
				{
					Module1.r_crget(PunktDba);
				}
				Module1.r_crset(AktivDba);
				if (Module1.r_findco(20401) == 0 && Module1.r_findco(0x4FB0) == 0 && Module1.r_recread(0x2745, medarbeider) == 0)
				{
					AnsattNr = medarbeider->ansnr;
					EksportOk = MedarbErPPCUser(medarbeider);
				}
			}
			return res;
		}

		private unsafe void SlettAktivitetPost(int* res)
		{
			SlettDeltaker(AktivDba, res);
		}

		/// <summary>
		/// Deletes the record at *dba and zeroes the address; the result goes into *res.
		/// </summary>
		private unsafe void SlettDeltaker(uint* dba, int* res)
		{
			*res = Module1.r_crset(dba);
			if (*res == 0)
			{
				*res = Module1.r_disdel();
			}
			if (*res == 0)
			{
				*dba = 0;
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Native buffers are freed only on explicit Dispose; there is no finalizer path that
			// frees them.
			if (disposing)
			{
				FreeRecords();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
