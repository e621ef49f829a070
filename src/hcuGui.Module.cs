/*
 * Declares the managed entry points into the native hcuCore library. The empty structs act as
 * opaque handle types, and the static extern methods take and return raw pointers to them. Each
 * call therefore crosses straight into native code with no managed wrapper. Strings cross as raw
 * single-byte pointers, and callers must prepare them as such.
 */
using System.Runtime.InteropServices;

/// <summary>
/// These empty structs serve only as distinct pointer types for native handles, so the compiler
/// rejects a room* where a manager* is expected. Managed code never reads through these pointers,
/// so their zero-field layout never matters.
/// </summary>
struct manager {}
struct selectable {}
struct point {}
struct node {}
struct element {}
struct room {}
struct feature {}
struct selectableVector {}
struct comboBoxList {}
struct HBITMAP__ {}

/// <summary>
/// The track core, src/hcuCore.cpp, which names each call.
/// </summary>
unsafe class Module {
    /// <summary>
    /// Each declaration binds by name to an export of hcuCore and is resolved when first called. A
    /// missing library or export therefore surfaces at that call as DllNotFoundException or
    /// EntryPointNotFoundException, not at startup.
    /// </summary>
    [DllImport("hcuCore")] public static extern manager* aaa();
    /// <summary>
    /// The name is passed as a raw sbyte*, so nothing is marshaled or copied. The caller supplies a
    /// null-terminated single-byte buffer, as the tests do with Marshal.StringToHGlobalAnsi.
    /// </summary>
    [DllImport("hcuCore")] public static extern manager* aab(sbyte* name);
    [DllImport("hcuCore")] public static extern void aad(manager* m, sbyte* name);
    [DllImport("hcuCore")] public static extern void abj(manager* m);
    [DllImport("hcuCore")] public static extern void aae(manager* m);
    /// <summary>
    /// With no MarshalAs attribute, bool parameters and return values cross as 4-byte Win32 BOOL
    /// values, where any nonzero value means true.
    /// </summary>
    [DllImport("hcuCore")] public static extern manager* aaj(manager* m, bool selected);
    [DllImport("hcuCore")] public static extern void aan(manager* m, manager* from);
    [DllImport("hcuCore")] public static extern void aap(manager* m);
    [DllImport("hcuCore")] public static extern selectable* aaf(manager* m, float x, float y, float r);
    [DllImport("hcuCore")] public static extern room* aag(manager* m);
    [DllImport("hcuCore")] public static extern feature* aah(manager* m);
    [DllImport("hcuCore")] public static extern element* aai(manager* m, float x, float y);
    [DllImport("hcuCore")] public static extern int aax(manager* m);
    [DllImport("hcuCore")] public static extern int aay(manager* m);
    [DllImport("hcuCore")] public static extern int aaz(manager* m);
    [DllImport("hcuCore")] public static extern room* aak(manager* m, uint i);
    [DllImport("hcuCore")] public static extern feature* aal(manager* m, uint i);
    [DllImport("hcuCore")] public static extern element* aam(manager* m, uint i);
    [DllImport("hcuCore")] public static extern element* aao(manager* m, int i);
    [DllImport("hcuCore")] public static extern float abl(manager* m);
    [DllImport("hcuCore")] public static extern float abm(manager* m);
    [DllImport("hcuCore")] public static extern float abn(manager* m);
    [DllImport("hcuCore")] public static extern float abo(manager* m);
    [DllImport("hcuCore")] public static extern void abk(manager* m, sbyte* name);
    [DllImport("hcuCore")] public static extern int yk(room* r);
    [DllImport("hcuCore")] public static extern node* yi(room* r, int i);
    [DllImport("hcuCore")] public static extern void yj(room* r, float x, float y);
    [DllImport("hcuCore")] public static extern float xw(node* n);
    [DllImport("hcuCore")] public static extern float xy(node* n);
    [DllImport("hcuCore")] public static extern float wu(point* p);
    [DllImport("hcuCore")] public static extern float ww(point* p);
    [DllImport("hcuCore")] public static extern int xo(element* e);
    [DllImport("hcuCore")] public static extern bool wq(selectable* s);
    [DllImport("hcuCore")] public static extern void wr(selectable* s, bool selected);
    [DllImport("hcuCore")] public static extern int wp(selectable* s);
    /// <summary>
    /// The float* is passed through unchanged. It must address caller-owned memory that stays fixed
    /// for the whole call, such as a stack local.
    /// </summary>
    [DllImport("hcuCore")] public static extern bool ws(selectable* s, int i, float* v);
    [DllImport("hcuCore")] public static extern void wt(selectable* s, int i, float v);
    [DllImport("hcuCore")] public static extern void wv(selectable* s, float x, float y);
    /// <summary>
    /// The selectableVector and comboBoxList handles come from the parameterless functions aqz and
    /// are. They are then passed to the other functions that take that handle type.
    /// </summary>
    [DllImport("hcuCore")] public static extern selectableVector* aqz();
    [DllImport("hcuCore")] public static extern void aqy(selectableVector* v);
    [DllImport("hcuCore")] public static extern int arb(selectableVector* v);
    [DllImport("hcuCore")] public static extern selectable* ara(selectableVector* v, int i);
    [DllImport("hcuCore")] public static extern void arc(selectableVector* v, selectable* s);
    [DllImport("hcuCore")] public static extern comboBoxList* are();
    [DllImport("hcuCore")] public static extern void ard(comboBoxList* c, manager* m);
    [DllImport("hcuCore")] public static extern int arg(comboBoxList* c);
    [DllImport("hcuCore")] public static extern selectable* arh(comboBoxList* c, int i);
    /// <summary>
    /// The returned sbyte* points into native memory. Turning it into a string needs a call such as
    /// Marshal.PtrToStringAnsi, and this declaration does not say who releases it.
    /// </summary>
    [DllImport("hcuCore")] public static extern sbyte* arf(comboBoxList* c, selectable* s);
}
