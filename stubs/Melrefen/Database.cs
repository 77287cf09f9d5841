// Stand-in for the order system's network-model database engine: one in-memory store of typed
// records with owner/member sets, a current record per thread and read/write locks per task.
// Results: 0 done, 1 none (end of set, no owner), 3 duplicate key, 5 lock not granted,
// -1 no current record, wrong type or not open.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

unsafe internal static partial class Module1
{
    class Post
    {
        public int type;
        public byte[] data;
        public readonly Dictionary<int, uint> eier = new Dictionary<int, uint>();                   // set -> owner
        public readonly Dictionary<int, List<uint>> medlemmer = new Dictionary<int, List<uint>>();  // set -> members
    }

    static readonly Dictionary<int, int> postlengde = new Dictionary<int, int>
    {
        { 0x27DF, sizeof(kunder) }, { 0x27ED, sizeof(lever) }, { 0x283E, sizeof(ordre) },
        { 0x2825, sizeof(vareadr) }, { 0x282D, sizeof(ordpunkt) }, { 0x2892, sizeof(ordpunktbelast) },
        { 0x2745, sizeof(medarb) }, { 0x2893, sizeof(deltaker) }, { 0x28A0, sizeof(sjekkliste) },
        { 0x28A1, sizeof(sjekklistesvar) },
    };

    static SortedDictionary<uint, Post> poster;   // by address; null while closed
    static uint nesteAdresse;
    [System.ThreadStatic] static uint gjeldende;  // the thread's current record, 0 for none
    static readonly List<int[]> laaser = new List<int[]>();   // { task, 'r' or 'w', number }

    public static int d_open(string path)
    {
        poster = new SortedDictionary<uint, Post>();
        nesteAdresse = 1;
        d_freeallA(0);
        return 0;
    }

    public static int d_close()
    {
        poster = null;
        return 0;
    }

    public static int Currtask => Thread.CurrentThread.ManagedThreadId;

    /// <summary>Locks every number before the closing 0, all or none.</summary>
    public static int r_locklist(int type, int[] list)
    {
        lock (laaser)
        {
            for (int i = 0; list[i] != 0; i++)
                foreach (int[] l in laaser)
                    if (l[0] != Currtask && l[2] == list[i] && (type == 'w' || l[1] == 'w'))
                        return 5;
            for (int i = 0; list[i] != 0; i++)
                laaser.Add(new[] { Currtask, type, list[i] });
        }
        return 0;
    }

    /// <summary>Frees the task's locks; task 0 frees every lock.</summary>
    public static int d_freeallA(int task)
    {
        lock (laaser)
            laaser.RemoveAll(l => task == 0 || l[0] == task);
        return 0;
    }

    static Post Gjeldende(int rec)
    {
        Post p = null;
        if (poster != null && poster.TryGetValue(gjeldende, out p) && rec != 0 && p.type != rec)
            p = null;
        return p;
    }

    /// <summary>kundenr and levernr, the first field of their records, are unique keys.</summary>
    static bool Unik(Post p, int rec, void* buf)
    {
        if (rec == 0x27DF || rec == 0x27ED)
            foreach (Post q in poster.Values)
                if (q != p && q.type == rec && System.BitConverter.ToInt32(q.data, 0) == *(int*)buf)
                    return false;
        return true;
    }

    public static int r_fillnew(int rec, void* buf)
    {
        if (poster == null || !postlengde.ContainsKey(rec))
            return -1;
        if (!Unik(null, rec, buf))
            return 3;
        Post p = new Post { type = rec, data = new byte[postlengde[rec]] };
        Marshal.Copy((System.IntPtr)buf, p.data, 0, p.data.Length);
        gjeldende = nesteAdresse++;
        poster.Add(gjeldende, p);
        return 0;
    }

    public static int r_recread(int rec, void* buf)
    {
        Post p = Gjeldende(rec);
        if (p == null)
            return -1;
        Marshal.Copy(p.data, 0, (System.IntPtr)buf, p.data.Length);
        return 0;
    }

    public static int r_recwrite(int rec, void* buf)
    {
        Post p = Gjeldende(rec);
        if (p == null)
            return -1;
        if (!Unik(p, rec, buf))
            return 3;
        Marshal.Copy((System.IntPtr)buf, p.data, 0, p.data.Length);
        return 0;
    }

    public static int r_crset(uint* dba)
    {
        if (poster == null || !poster.ContainsKey(*dba))
            return -1;
        gjeldende = *dba;
        return 0;
    }

    public static int r_crget(uint* dba)
    {
        if (Gjeldende(0) == null)
            return -1;
        *dba = gjeldende;
        return 0;
    }

    /// <summary>The current record becomes the owner's last member in the set.</summary>
    public static int r_connect(int set, uint* owner)
    {
        Post p = Gjeldende(0);
        if (p == null || !poster.TryGetValue(*owner, out Post o))
            return -1;
        if (!o.medlemmer.ContainsKey(set))
            o.medlemmer[set] = new List<uint>();
        o.medlemmer[set].Add(gjeldende);
        p.eier[set] = *owner;
        return 0;
    }

    /// <summary>The owner of the current record in the set becomes current.</summary>
    public static int r_findco(int set)
    {
        Post p = Gjeldende(0);
        if (p == null)
            return -1;
        if (!p.eier.TryGetValue(set, out uint o))
            return 1;
        gjeldende = o;
        return 0;
    }

    /// <summary>The first member that the current record owns in the set becomes current.</summary>
    public static int r_findfm(int set)
    {
        Post p = Gjeldende(0);
        if (p == null)
            return -1;
        if (!p.medlemmer.TryGetValue(set, out List<uint> l) || l.Count == 0)
            return 1;
        gjeldende = l[0];
        return 0;
    }

    /// <summary>The member after the current one in the set becomes current.</summary>
    public static int r_findnm(int set)
    {
        Post p = Gjeldende(0);
        if (p == null)
            return -1;
        if (!p.eier.TryGetValue(set, out uint o))
            return 1;
        List<uint> l = poster[o].medlemmer[set];
        int i = l.IndexOf(gjeldende) + 1;
        if (i >= l.Count)
            return 1;
        gjeldende = l[i];
        return 0;
    }

    public static int r_recfrst(int rec)
    {
        gjeldende = 0;
        return r_recnext(rec);
    }

    /// <summary>The next record of the type after the current one, in address order.</summary>
    public static int r_recnext(int rec)
    {
        if (poster == null)
            return -1;
        foreach (KeyValuePair<uint, Post> kv in poster)
            if (kv.Key > gjeldende && kv.Value.type == rec)
            {
                gjeldende = kv.Key;
                return 0;
            }
        return 1;
    }

    /// <summary>Takes the current record out of every set, as member and as owner, and deletes it.</summary>
    public static int r_disdel()
    {
        Post p = Gjeldende(0);
        if (p == null)
            return -1;
        foreach (KeyValuePair<int, uint> e in p.eier)
            poster[e.Value].medlemmer[e.Key].Remove(gjeldende);
        foreach (KeyValuePair<int, List<uint>> m in p.medlemmer)
            foreach (uint a in m.Value)
                poster[a].eier.Remove(m.Key);
        poster.Remove(gjeldende);
        gjeldende = 0;
        return 0;
    }
}
