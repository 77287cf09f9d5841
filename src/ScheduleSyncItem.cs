/*
 * Holds one schedule activity as native records while it is synchronised between a CSCSchedule and
 * a record store reached through Module1 calls. The constructor allocates and zeroes the buffers,
 * and Dispose frees them. ReadFromSC fills them from a schedule, while ReadFromMelrefen loads a
 * stored activity with its linked addresses and employee. NeedExport decides from the resulting
 * flags, and SlettAktivitet deletes the activity and a superseded participant.
 */
using System;
using SCImpExpNET;

internal partial class ScheduleSyncItem : IDisposable
	{
		private unsafe ordpunktbelast* StartRec;

		private unsafe ordpunktbelast* SluttRec;

		private unsafe medarb* medarbeider;

		/// <summary>
		/// A value of zero in any of these four addresses means no record is known.
		/// </summary>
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

		public unsafe ScheduleSyncItem()
		{
			StartRec = (ordpunktbelast*)Module1.@new(60u);
			SluttRec = (ordpunktbelast*)Module1.@new(60u);
			medarbeider = (medarb*)Module1.@new(456u);
			// Zeroing matters because NeedExport treats a scid of 0 as an activity with no id yet.
			Module1.memset(StartRec, 0, 60u);
			Module1.memset(SluttRec, 0, 60u);
			Module1.memset(medarbeider, 0, 456u);
			AktivDba = (uint*)Module1.@new(4u);
			DeltakerDba = (uint*)Module1.@new(4u);
			OldDeltakerDba = (uint*)Module1.@new(4u);
			PunktDba = (uint*)Module1.@new(4u);
			*AktivDba = 0;
			*DeltakerDba = 0;
			*OldDeltakerDba = 0;
			*PunktDba = 0;
		}

		public unsafe bool NeedExport()
		{
			bool flag = false;
			if (EksportOk)
			{
				// scid holds the schedule id copied in ReadFromSC; zero means the activity
				// has no id there yet, so it is exported even without a change flag.
				if (StartRec->scid == 0 || EndretFraMelrefen)
				{
					flag = true;
				}
			}
			return flag;
		}

		public unsafe bool MedarbErPPCUser(medarb* rm)
		{
			// True when bit 2 of status is clear.
			return (rm->status & 2) == 0;
		}

		public unsafe bool ReadFromSC(CSCSchedule schd)
		{
			string IDExt = null;
			string[] deler = null;
			// Description is copied into the 31-byte beskrivelse of the start record.
			Module1.ks(schd.Description, StartRec->beskrivelse, 31);
			StartRec->dato = Module1.lq(schd.StartTime, &StartRec->starttid);
			SluttRec->dato = Module1.lq(schd.EndTime, &SluttRec->slutttid);
			StartRec->scid = schd.ScheduleID;
			if (!string.IsNullOrEmpty(schd.ScheduleIDExt))
			{
				// Empty ids are skipped, but a non-numeric value makes int.Parse throw.
				StartRec->extid = int.Parse(schd.ScheduleIDExt);
			}
			schd.GetEmployeeIDExt(ref IDExt);
			AnsattNr = int.Parse(IDExt);
			SCOrdreErJobb = false;
			schd.GetAssignmentIDExt(ref IDExt);
			// For example, "1234;5" gives OrdreNr 1234, PunktNr "5" and a job, while "1234;" gives
			// no job and "1234;5;6" sets only OrdreNr. ";5" fails the > 0 test, falls to the else
			// branch and throws in int.Parse.
			if (IDExt.IndexOf(';') > 0)
			{
				deler = IDExt.Split(';');
				OrdreNr = int.Parse(deler[0]);
				if (deler.Length == 2)
				{
					PunktNr = deler[1];
					SCOrdreErJobb = !string.IsNullOrEmpty(PunktNr);
				}
			}
			else if (!string.IsNullOrEmpty(IDExt))
			{
				OrdreNr = int.Parse(IDExt);
			}
			// Always returns true; bad input surfaces as an exception instead.
			return true;
		}

		public unsafe void SlettAktivitet(int* res)
		{
			// Does nothing unless *res is already 0 and an activity address is set, so callers can
			// chain steps and stop after the first error.
			if (*res == 0 && *AktivDba != 0)
			{
				*res = Module1.r_crset(AktivDba);
				if (*res == 0)
				{
					// Each r_crget is followed by r_crset(AktivDba), so the next r_findco and the
					// delete start again from the activity address.
					if (*PunktDba == 0 && Module1.r_findco(20230) == 0)
					{
						Module1.r_crget(PunktDba);
						Module1.r_crset(AktivDba);
					}
					if (Module1.r_findco(20401) == 0)
					{
						Module1.r_crget(OldDeltakerDba);
						Module1.r_crset(AktivDba);
					}
					SlettAktivitetPost(res);
					// The old participant is removed only if the activity delete succeeded, one
					// was found, and it differs from the current DeltakerDba.
					if (*res == 0 && *OldDeltakerDba != 0 && *OldDeltakerDba != *DeltakerDba)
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
				// The && chain stops at the first nonzero result. AnsattNr and EksportOk change
				// only when all three calls succeed; otherwise EksportOk keeps its earlier value,
				// which is false on a new item.
				if (Module1.r_findco(20401) == 0 && Module1.r_findco(0x4FB0) == 0 && Module1.r_recread(0x2745, medarbeider) == 0)
				{
					AnsattNr = medarbeider->ansnr;
					EksportOk = MedarbErPPCUser(medarbeider);
				}
			}
			// Returns only the result of the set and read; failed lookups after them do not change
			// it.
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

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The native buffers are freed only on the disposing path.
				FreeRecords();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
