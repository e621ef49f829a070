/*
 * Edits one track, held in an unmanaged manager m, inside a child window of the main form. Each
 * edit ends in changed(), which rebuilds the off-screen bitmap b from m, keeps the view where it
 * was and refills the shared properties panel p. Painting only copies b to the form at curX, curY.
 * Mouse presses are mapped back through the same offset and zoom into track coordinates and
 * handled by the current tool number, which the main window sets. Selected objects sit in sv and
 * object names in cbl. Before each edit a snapshot of m goes on undos, so undo and redo swap whole
 * manager pointers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

partial class guiDoc : System.Windows.Forms.Form {

	private unsafe manager* m;

	private System.Windows.Forms.VScrollBar v;
	private System.Windows.Forms.HScrollBar h;
	/// <summary>
	/// Picture of the whole track at the current zoom, with a 50-pixel margin on every side. Only
	/// drawBitmap replaces it, so scrolling alone just moves it.
	/// </summary>
	private Bitmap b;
	private System.Windows.Forms.Panel p = new Panel();
	
	private float curXZoom;
	private float curYZoom;
	private float curZoom;
	private bool modified;
	/// <summary>
	/// Tool number 0 to 6, in Tools menu order. OnMouseUp acts on it and drawLines checks it.
	/// </summary>
	private int tool;
	/// <summary>
	/// Form position of the bitmap's top-left corner. Scrolling shifts it and drawBitmap re-centers
	/// it.
	/// </summary>
	private int curX;
	private int curY;
	/// <summary>
	/// Track coordinates that land on bitmap pixel 50, read from abm and abo on each redraw.
	/// </summary>
	private float xOffset;
	private float yOffset;
	/// <summary>
	/// Last scroll bar values, so each ValueChanged moves the view only by the difference.
	/// </summary>
	private int curVBarPos;
	private int curHBarPos;

	/// <summary>
	/// Entry 0 is the object the build and placement tools extend or edit, and the one named in the
	/// panel.
	/// </summary>
	private unsafe selectableVector* sv;
	private unsafe comboBoxList* cbl;

	public string path;
	/// <summary>
	/// Earlier managers, newest last. redos holds the ones undone since the last new edit.
	/// </summary>
	private List<IntPtr> undos = new List<IntPtr>();
	private List<IntPtr> redos = new List<IntPtr>();
	/// <summary>
	/// Static, so a copy in one window can be pasted into another. It stays zero until the first
	/// copy.
	/// </summary>
	private static IntPtr clipboard;
	/// <summary>
	/// Track coordinates of the last mouse press, used by OnMouseUp for hit-testing and for the
	/// drag distance.
	/// </summary>
	private float pressX;
	private float pressY;

	/// <summary>
	/// Without a manager argument, a new one comes from Module.aaa.
	/// </summary>
	public unsafe guiDoc(hcuGui parent, Panel p) : this(parent, p, Module.aaa()) {
	}

	public unsafe guiDoc(hcuGui parent, Panel p, manager* m) {
		MdiParent = parent;
		Text = "Untitled";
		BackColor = Color.White;
		this.p = p;
		v = new VScrollBar();
		v.Dock = DockStyle.Right;
		v.ValueChanged += new System.EventHandler(VScrollClickGo);
		h = new HScrollBar();
		h.Dock = DockStyle.Bottom;
		h.ValueChanged += new System.EventHandler(HScrollClickGo);
		Controls.Add(v);
		Controls.Add(h);
		sv = Module.aqz();
		cbl = Module.are();
		// Must be set before setManager, whose first drawBitmap multiplies by it.
		curXZoom = curYZoom = 1;
		setManager(m);
	}

	public unsafe manager* getManager(){
		return m;
	}

	public unsafe void setManager(manager* m){
		this.m = m;
		drawBitmap();
		// Ranges are one unit per 5 bitmap pixels at zoom 1. Setting Value fires ValueChanged,
		// which stores the middle as curVBarPos and curHBarPos. The redraw in setZoom then
		// re-centers the picture, so the bars start mid-range with the track centered.
		v.Maximum = b.Height / 5;
		v.Value = v.Maximum / 2;
		h.Maximum = b.Width / 5;
		h.Value = h.Maximum / 2;
		// Picks the smaller ratio so the whole bitmap fits. A 300 by 200 form and a 600 by 300
		// bitmap give 0.5 and 0.67, so the zoom becomes 0.5.
		if ((float)Width / (float)b.Width < (float)Height / (float)b.Height) {
			setZoom ((float)Width / (float)b.Width);
		} else {
			setZoom ((float)Height / (float)b.Height);
		}
		RefreshObjectSelector();
	}

	public unsafe void compile(sbyte* savename, sbyte* compilename) {
		save(savename);
		Module.abk (m, compilename);
	}

	/// <summary>
	/// The modified flag is cleared only after the three manager calls, so askToSave skips this
	/// document until the next change.
	/// </summary>
	public unsafe void save(sbyte* name){
		Module.aad (m, name);
		Module.abj (m);
		Module.aae (m);
		modified = false;
	}

	public unsafe bool isModified(){
		return modified;
	}

	/// <summary>
	/// Dropping the selection keeps the new tool from acting on objects picked with the old one.
	/// The canvas is not redrawn here.
	/// </summary>
	public unsafe void setTool(int value) {
		tool = value;
		deselectAll();
		RefreshObjectSelector();
	}

	public void zoom (float multiplier) {
		// multiplier is a divisor: 0.5 from Zoom In turns zoom 1 into 2, and 2 from Zoom Out turns
		// it into 0.5.
		setZoom (curXZoom / multiplier);
		Refresh();
	}

	public void zoomPercentage (double percentage) {
		// 150 percent becomes zoom 1.5.
		setZoom((float)(percentage / 100));
		Refresh();
	}

	private void draw(){
		// Any exception while painting is caught and dropped.
		try{
			using (Graphics g = CreateGraphics()) {
				g.Clear (BackColor);
				g.DrawImage (b, curX, curY);
			}
		} catch (Exception){
		}
	}

	unsafe private void drawBitmap(){
		b?.Dispose();
		// Each side is the spread between abl and abm (or abn and abo) times the zoom, plus 100.
		// With abl 400, abm 100 and zoom 0.5 the width is 250.
		b = new Bitmap ((int)(Math.Abs(Module.abl(m) - Module.abm(m)) * curXZoom + 100), (int)(Math.Abs(Module.abn(m) - Module.abo(m)) * curYZoom + 100));
		xOffset = Module.abm(m);
		yOffset = Module.abo(m);
		// Centers the bitmap in the form. reselected overrides this to keep the view still.
		curX = (Width - b.Width) / 2;
		curY = (Height - b.Height) / 2;
		// Nodes go over lines and elements over both, so the later calls win where pixels overlap.
		drawLines();
		drawNodes();
		drawElements();
		draw();
	}

	unsafe private void drawLines(){
		int e, f, g, i, j, k, r;
		Color black = Color.Black;
		Color firebrick = Color.Firebrick;

		// Starting with the last vertex as the previous point makes segment 0 the closing edge
		// back to the first vertex.
		for (int p=0; p<Module.aax(m); p++) {
			r = (int)((Module.xw(Module.yi(Module.aak(m, (uint)p), Module.yk(Module.aak(m, (uint)p)) - 1)) - xOffset) * curXZoom);
			k = (int)((Module.xy(Module.yi(Module.aak(m, (uint)p), Module.yk(Module.aak(m, (uint)p)) - 1)) - yOffset) * curYZoom);
			for (f=0; f<Module.yk(Module.aak(m, (uint)p)); f++) {
				i = (int)((Module.xw(Module.yi(Module.aak(m, (uint)p), f)) - xOffset) * curXZoom);
				g = (int)((Module.xy(Module.yi(Module.aak(m, (uint)p), f)) - yOffset) * curYZoom);
				// While tool 3 is active, the closing edge of the first selected outline in this
				// list is left out, so that outline shows as open.
				if (tool != 3 || f != 0 || Module.aak(m, (uint)p) != Module.ara(sv, 0)) {
					drawLineInBitmap (black, i, g, r, k);
				}
				r = i;
				k = g;
			}
		}
		for (int p=0; p<Module.aay(m); p++) {
			r = (int)((Module.xw(Module.yi((room*)Module.aal(m, (uint)p), Module.yk((room*)Module.aal(m, (uint)p)) - 1)) - xOffset) * curXZoom);
			k = (int)((Module.xy(Module.yi((room*)Module.aal(m, (uint)p), Module.yk((room*)Module.aal(m, (uint)p)) - 1)) - yOffset) * curYZoom);
			for (e=0; e<Module.yk((room*)Module.aal(m, (uint)p)); e++) {
				i = (int)((Module.xw(Module.yi((room*)Module.aal(m, (uint)p), e)) - xOffset) * curXZoom);
				g = (int)((Module.xy(Module.yi((room*)Module.aal(m, (uint)p), e)) - yOffset) * curYZoom);
				j = 0;
				// In this list, the closing edge of the first selected outline is left out
				// whatever the tool.
				if (e == 0){
					if (Module.aal(m, (uint)p) == Module.ara (sv, 0)){
						j = 1;
					}
				}
				if (j == 0) {
					drawLineInBitmap (firebrick, i, g, r, k);
				}
				r = i;
				k = g;
			}
		}
	}

	/// <summary>
	/// Puts a radius-3 dot with a black outline on every vertex of both lists. Dots are green by
	/// default, and purple or aqua (depending on the list) when wq reports true.
	/// </summary>
	unsafe private void drawNodes(){
		uint b, c;
		int f, g, i, k, r, s;

		for (c=0; c<Module.aax(m); c++) {
			k = (int)((Module.xw(Module.yi(Module.aak(m, c), Module.yk(Module.aak(m, c)) - 1)) - xOffset) * curXZoom);
			i = (int)((Module.xy(Module.yi(Module.aak(m, c), Module.yk(Module.aak(m, c)) - 1)) - yOffset) * curYZoom);
			for (s=0; s<Module.yk(Module.aak(m, c)); s++) {
				g = (int)((Module.xw(Module.yi(Module.aak(m, c), s)) - xOffset) * curXZoom);
				f = (int)((Module.xy(Module.yi(Module.aak(m, c), s)) - yOffset) * curYZoom);
				if (Module.wq((selectable*)Module.yi(Module.aak(m, c), s))){
					drawCircleInBitmap (Color.Purple, g, f, 3);
					outlineCircleInBitmap (Color.Black, g, f, 3);
				} else {
					drawCircleInBitmap (Color.Green, g, f, 3);
					outlineCircleInBitmap (Color.Black, g, f, 3);
				}
				k = g;
				i = f;
			}
		}
		for (b=0; b<Module.aay(m); b++) {
			k = (int)((Module.xw(Module.yi((room*)Module.aal(m, b), Module.yk((room*)Module.aal(m, b)) - 1)) - xOffset) * curXZoom);
			i = (int)((Module.xy(Module.yi((room*)Module.aal(m, b), Module.yk((room*)Module.aal(m, b)) - 1)) - yOffset) * curYZoom);
			for (r=0; r<Module.yk((room*)Module.aal(m, b)); r++) {
				g = (int)((Module.xw(Module.yi((room*)Module.aal(m, b), r)) - xOffset) * curXZoom);
				f = (int)((Module.xy(Module.yi((room*)Module.aal(m, b), r)) - yOffset) * curYZoom);
				if (Module.wq((selectable*)Module.yi((room*)Module.aal(m, b), r))){
					drawCircleInBitmap (Color.Aqua, g, f, 3);
					outlineCircleInBitmap (Color.Black, g, f, 3);
				} else {
					drawCircleInBitmap (Color.Green, g, f, 3);
					outlineCircleInBitmap (Color.Black, g, f, 3);
				}
				k = g;
				i = f;
			}
		}
	}

	unsafe private void drawElements(){
		uint a;
		int x, y;
		Color black = Color.Black;

		// Elements get radius-5 dots: purple when wq reports true, otherwise the color from
		// getColor.
		for (a=0; a<Module.aaz(m); a++) {
			x = (int)((Module.wu((point*)Module.aam(m, a)) - xOffset) * curXZoom);
			y = (int)((Module.ww((point*)Module.aam(m, a)) - yOffset) * curYZoom);
			if (Module.wq((selectable*)Module.aam(m, a))){
				drawCircleInBitmap (Color.Purple, x, y, 5);
			} else {
				drawCircleInBitmap (getColor (Module.xo(Module.aam(m, a))), x, y, 5);
			}
			outlineCircleInBitmap (black, x, y, 5);
		}
		// The aao list is read at a fixed count of ten. Its dots are yellow when wq reports true
		// and black otherwise, each with a red outline.
		for (int p=0; p<10; p++) {
			x = (int)((Module.wu((point*)Module.aao(m, p)) - xOffset) * curXZoom);
			y = (int)((Module.ww((point*)Module.aao(m, p)) - yOffset) * curYZoom);
			if (Module.wq((selectable*)Module.aao(m, p))){
				drawCircleInBitmap (Color.Yellow, x, y, 5);
			} else {
				drawCircleInBitmap (Color.Black, x, y, 5);
			}
			outlineCircleInBitmap (Color.Red, x, y, 5);
		}
	}

	/// <summary>
	/// Draws from (x1, y1) towards (x2, y2). The loop walks the longer axis so
	/// each step sets one pixel, and the end point itself is never drawn.
	/// </summary>
	void drawLineInBitmap (Color color, int x1, int y1, int x2, int y2) {
		float xdif = x2 - x1;
		float ydif = y2 - y1;
		float xr;
		float yr;
		int sign = 1;

		// Walks the longer axis in whole steps. The differences come from ints, so xr or yr
		// reaches them exactly and the loop ends. From (0,0) to (3,1) it sets (50,50), (51,50) and
		// (52,50). Two equal points draw nothing.
		if (xdif != 0 && Math.Abs(xdif) > Math.Abs(ydif)) {
			if (xdif < 0) sign = -1;
			for (xr=0; xr!=xdif; xr+=sign) {
				b.SetPixel ((int)(xr + x1) + 50, (int)(xr / xdif * ydif + y1) + 50, color);
			}
		} else {
			if (ydif < 0) sign = -1;
			for (yr=0; yr!=ydif; yr+=sign) {
				b.SetPixel ((int)(yr / ydif * xdif + x1) + 50, (int)(yr + y1) + 50, color);
			}
		}
	}

	void drawCircleInBitmap (Color color, int x, int y, int radius) {
		// Fills each pixel of the (2r+1) square whose distance from the center is at most r. The
		// added 50 again matches the bitmap margin.
		for (int row=0; row<=radius*2; row++) {
			for (int col=0; col<=radius*2; col++) {
				if (radius >= Math.Sqrt (Math.Pow (Math.Abs (row - radius), 2) + Math.Pow (Math.Abs (col - radius), 2))) {
					b.SetPixel (x + col + 50 - radius, y + row + 50 - radius, color);
				}
			}
		}
	}

	void outlineCircleInBitmap (Color color, int x, int y, int radius) {
		for (int row=0; row<=radius*2; row++) {
			for (int col=0; col<=radius*2; col++) {
				// Keeps pixels whose distance is within half a pixel of r. For r = 3 that includes
				// distances 3 and 2.83 but not 2.24.
				if ((radius - .5) <= Math.Sqrt (Math.Pow (Math.Abs (row - radius), 2) + Math.Pow (Math.Abs (col - radius), 2)) && (radius + .5) >= Math.Sqrt (Math.Pow (Math.Abs (row - radius), 2) + Math.Pow (Math.Abs (col - radius), 2))) {
					b.SetPixel (x + col + 50 - radius, y + row + 50 - radius, color);
				}
			}
		}
	}

	/// <summary>
	/// x and y keep the same zoom. The bitmap is then rebuilt, so b changes size after this call.
	/// </summary>
	void setZoom (float zoom) {
		curXZoom = zoom;
		curYZoom = curXZoom;
		drawBitmap();
	}

	/// <summary>
	/// Does not redraw; callers follow with reselected or changed.
	/// </summary>
	unsafe void deselectAll() {
		for (int p=0; p<Module.arb(sv); p++) {
			Module.wr (Module.ara(sv, p), false);
		}
		Module.aqy (sv);
	}

	void VScrollClickGo(object sender, System.EventArgs e) {
		// One bar unit is 5 pixels, so moving down by 2 shifts the picture up 10. Refresh only
		// repaints the existing bitmap.
		curY -= (v.Value - curVBarPos) * 5;
		curVBarPos = v.Value;
		Refresh();
	}

	void HScrollClickGo(object sender, System.EventArgs e) {
		curX -= (h.Value - curHBarPos) * 5;
		curHBarPos = h.Value;
		Refresh();
	}

	/// <summary>
	/// Index 24 of p is the selected-objects list, 2 the object label and 1 the object combo box,
	/// following the main window's AddRange order.
	/// </summary>
	unsafe void RefreshObjectsSelected() {
		((p.Controls[24] as ListBox).Items).Clear();
		for (int i=0; i<Module.arb(sv); i++) {
			((p.Controls[24] as ListBox).Items).Add(new String (Module.arf(cbl, Module.ara(sv, i))));
		}
		selectable* s = Module.ara(sv, 0);
		p.Controls[2].Text = s == null ? "" : new String (Module.arf(cbl, s));
		for (int i=0; i<10; i++) {
			float x;
			// Property i lives in control 6+i for 0 to 4 and in control 14+i for 5 to 9, so
			// property 7 is control 21. edit reverses this mapping.
			Control c = p.Controls[i < 5 ? 6 + i : 14 + i];
			if (c is ComboBox) ((ComboBox)c).SelectedIndex = -1;
			// When ws returns false for a property, its control is left blank.
			c.Text = s != null && Module.ws(s, i, &x) ? x.ToString() : "";
		}
	}

	internal unsafe void RefreshObjectSelector() {
		ComboBox c = p.Controls[1] as ComboBox;
		// ard rebuilds cbl from m, so combo box index i matches arh(cbl, i). pick and selectAll
		// rely on this.
		Module.ard(cbl, m);
		c.Items.Clear();
		for (int i=0; i<Module.arg(cbl); i++) {
			c.Items.Add(new String (Module.arf(cbl, Module.arh(cbl, i))));
		}
		RefreshObjectsSelected();
	}

	unsafe void select(selectable* s) {
		// Marks and records the object without redrawing.
		Module.wr (s, true);
		Module.arc (sv, s);
	}

	/// <summary>
	/// Redraws with each track point where it was on screen, so a click lands where it is made.
	/// </summary>
	void reselected() {
		// Keeps the screen position of track coordinate 0. With curX 10, xOffset 20 and zoom 2, x
		// is -30; if the redraw makes xOffset 5, curX becomes -20.
		float x = curX - xOffset * curXZoom;
		float y = curY - yOffset * curYZoom;
		drawBitmap();
		curX = (int)(x + xOffset * curXZoom);
		curY = (int)(y + yOffset * curYZoom);
		Refresh();
		RefreshObjectsSelected();
	}

	unsafe void remember() {
		// Called before each mutation. Any new edit empties redos.
		undos.Add((IntPtr)Module.aaj(m, false));
		redos.Clear();
	}

	void changed() {
		modified = true;
		// reselected redraws before the selector is rebuilt from the changed manager.
		reselected();
		RefreshObjectSelector();
	}

	unsafe void step(List<IntPtr> from, List<IntPtr> to) {
		// An empty history does nothing. With undos [A] and m = B, undo leaves m = A and redos
		// [B].
		if (from.Count == 0) return;
		// The selection is cleared before m is swapped, because sv holds objects taken from the
		// outgoing manager.
		deselectAll();
		to.Add((IntPtr)m);
		m = (manager*)from[from.Count - 1];
		from.RemoveAt(from.Count - 1);
		changed();
	}

	internal void undo() {
		step(undos, redos);
	}

	internal void redo() {
		step(redos, undos);
	}

	internal unsafe void copy() {
		// aaj is called with true here and with false in remember.
		clipboard = (IntPtr)Module.aaj(m, true);
	}

	internal unsafe void cut() {
		// The copy is taken before aap changes m. remember also runs first, so undo brings back
		// the manager as it was.
		copy();
		remember();
		Module.aap(m);
		deselectAll();
		changed();
	}

	internal unsafe void paste() {
		// The clipboard is kept, so it can be pasted again.
		if (clipboard == IntPtr.Zero) return;
		remember();
		Module.aan(m, (manager*)clipboard);
		changed();
	}

	internal unsafe void selectAll() {
		deselectAll();
		// Selects every object cbl listed at its last rebuild.
		for (int i=0; i<Module.arg(cbl); i++) {
			select(Module.arh(cbl, i));
		}
		reselected();
	}

	internal unsafe void pick(int i) {
		deselectAll();
		select(Module.arh(cbl, i));
		reselected();
	}

	/// <summary>
	/// Controls 6 to 10 and 19 to 23 hold properties 0 to 9 of hcuCore's selectable.
	/// </summary>
	internal unsafe void edit(int i) {
		float x;
		// Text that is not a number is ignored and adds no undo entry. The value goes to every
		// selected object; control 9 maps to property 3 and control 21 to property 7.
		if (!float.TryParse(p.Controls[i].Text, out x)) return;
		remember();
		for (int j=0; j<Module.arb(sv); j++) {
			Module.wt(Module.ara(sv, j), i < 19 ? i - 6 : i - 14, x);
		}
		changed();
	}

	protected override void OnMouseDown(MouseEventArgs e) {
		// Inverse of the drawing map. e.X 150, curX 0, zoom 2 and xOffset 10 give (150 - 0 - 50) /
		// 2 + 10 = 60.
		pressX = (e.X - curX - 50) / curXZoom + xOffset;
		pressY = (e.Y - curY - 50) / curYZoom + yOffset;
	}

	protected override unsafe void OnMouseUp(MouseEventArgs e) {
		float x = (e.X - curX - 50) / curXZoom + xOffset;
		float y = (e.Y - curY - 50) / curYZoom + yOffset;
		// Hit test at the press point, with a tolerance of 5 screen pixels converted to track
		// units.
		selectable* s = Module.aaf(m, pressX, pressY, 5 / curXZoom);
		selectable* first = Module.ara(sv, 0);

		// The select tool, or a right-click while building, only changes the selection. A
		// right-click empties it, so the next left click starts a new outline.
		if (tool == 0 || (tool == 3 || tool == 4) && e.Button == MouseButtons.Right) {
			deselectAll();
			if (tool == 0 && s != null) select(s);
			reselected();
			return;
		}
		// The node editor drags only a hit object for which wp gives 0. Otherwise nothing is
		// recorded.
		if (tool == 1 && (s == null || Module.wp(s) != 0)) return;
		remember();
		if (tool == 1) Module.wv(s, x - pressX, y - pressY);
		// Move Selection shifts every selected object by the press-to-release distance.
		for (int i=0; tool == 2 && i<Module.arb(sv); i++) {
			Module.wv(Module.ara(sv, i), x - pressX, y - pressY);
		}
		if (tool == 3 || tool == 4) {
			// Kinds 1 and 2 are room and feature; 4 below is a start position.
			if (first == null || Module.wp(first) != tool - 2) {
				deselectAll();
				first = tool == 3 ? (selectable*)Module.aag(m) : (selectable*)Module.aah(m);
				select(first);
			}
			// Each left click passes the release point to yj on that object.
			Module.yj((room*)first, x, y);
		}
		if (tool == 5) {
			deselectAll();
			select((selectable*)Module.aai(m, x, y));
		}
		if (tool == 6) {
			// Uses the first selected object when wp gives 4, otherwise aao(m, 0). Properties 5
			// and 6 are shown in the panel's x and y boxes.
			if (first == null || Module.wp(first) != 4) first = (selectable*)Module.aao(m, 0);
			Module.wt(first, 5, x);
			Module.wt(first, 6, y);
		}
		// Every path that reaches here has already called remember.
		changed();
	}

	private Color getColor (int elementTypeId) {
		// Returns yellow for every type id.
		return Color.Yellow;
	}

	protected override void OnPaint(PaintEventArgs e){
		// Only copies the cached bitmap; nothing is rebuilt on paint.
		draw();
	}
}
