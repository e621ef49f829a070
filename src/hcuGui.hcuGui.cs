/*
 * Main window of the track editor: an MDI container holding one guiDoc per open track, plus a
 * right-hand panel of property controls that all documents share. Most menu handlers forward to
 * the active guiDoc and do nothing when there is none. File handlers turn paths into ANSI strings
 * for the unmanaged open, save and compile calls. The order in which controls are added to the
 * properties panel fixes their indices, which guiDoc reads and editProperty reports back, so both
 * sides depend on that order. Switching windows refills the panel from the newly active document.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

partial class hcuGui : System.Windows.Forms.Form {

    /// <summary>
    /// Docked right and 230 pixels wide, it holds the Properties heading and the properties panel.
    /// </summary>
    private System.Windows.Forms.Panel toolbox = new Panel();
    /// <summary>
    /// Shared by every open document; each guiDoc reaches its controls by index.
    /// </summary>
    private System.Windows.Forms.Panel properties = new Panel();
    private System.Windows.Forms.Label lproperties = new Label();
    private System.Windows.Forms.Label lselected = new Label();
    private System.Windows.Forms.ComboBox selected = new ComboBox();
    private System.Windows.Forms.Label objectType = new Label();
    private System.Windows.Forms.Label lwallTexture = new Label();
    private System.Windows.Forms.Label lceilTexture = new Label();
    private System.Windows.Forms.Label lfloorTexture = new Label();
    private System.Windows.Forms.ComboBox wallTexture = new ComboBox();
    private System.Windows.Forms.ComboBox ceilTexture = new ComboBox();
    private System.Windows.Forms.ComboBox floorTexture = new ComboBox();
    private System.Windows.Forms.TextBox ceiling = new TextBox();
    private System.Windows.Forms.TextBox floor = new TextBox();
    private System.Windows.Forms.Label lceiling = new Label();
    private System.Windows.Forms.Label lfloor = new Label();
    private System.Windows.Forms.Label positioning = new Label();
    private System.Windows.Forms.Label lxpos = new Label();
    private System.Windows.Forms.Label lypos = new Label();
    private System.Windows.Forms.Label lzpos = new Label();
    private System.Windows.Forms.Label langle = new Label();
    private System.Windows.Forms.Label lelementType = new Label();
    private System.Windows.Forms.TextBox xpos = new TextBox();
    private System.Windows.Forms.TextBox ypos = new TextBox();
    private System.Windows.Forms.TextBox zpos = new TextBox();
    private System.Windows.Forms.TextBox angle = new TextBox();
    private System.Windows.Forms.ComboBox elementType = new ComboBox();
    private System.Windows.Forms.ListBox objectsSelected = new ListBox();
    private System.Windows.Forms.StatusBar statusbar = new StatusBar();
    private System.Windows.Forms.ToolBar toolbar = new ToolBar();
    /// <summary>
    /// ofd and sfd use the track filter set in the constructor. cfd picks where a compile is
    /// written.
    /// </summary>
    private System.Windows.Forms.OpenFileDialog ofd = new OpenFileDialog();
    private System.Windows.Forms.SaveFileDialog sfd = new SaveFileDialog();
    private System.Windows.Forms.SaveFileDialog cfd = new SaveFileDialog();

	private unsafe manager* m;
	private unsafe HBITMAP__* bmpPointer;
	private unsafe HBITMAP__* bmpHammer;
	private unsafe HBITMAP__* bmpHand;

    [STAThread]
    static void Main() {
        Application.Run(new hcuGui());
    }

    public hcuGui() {
        Text = "hcuGui";
        // Documents are shown as MDI children of this form.
        IsMdiContainer = true;
        ClientSize = new Size(900, 600);
        Menu = makeMainMenu();
        toolbar.Dock = DockStyle.Top;
        statusbar.Dock = DockStyle.Bottom;
        toolbox.Dock = DockStyle.Right;
        toolbox.Width = 230;
        lproperties.Text = "Properties";
        lproperties.Dock = DockStyle.Top;
        properties.Dock = DockStyle.Fill;
        // The Fill panel is added before its Top label because docking is laid out from the last
        // control back. The label takes its strip first and the panel fills the rest.
        toolbox.Controls.Add(properties);
        toolbox.Controls.Add(lproperties);
        // This order fixes the indices guiDoc uses. 1 is the object combo box and 2 the object
        // label. 6 to 10 are the three textures, ceiling and floor. 19 to 23 are x, y, z, angle
        // and element type, and 24 is the selected-objects list.
        properties.Controls.AddRange(new Control[] { lselected, selected, objectType, lwallTexture, lceilTexture, lfloorTexture, wallTexture, ceilTexture, floorTexture, ceiling, floor, lceiling, lfloor, positioning, lxpos, lypos, lzpos, langle, lelementType, xpos, ypos, zpos, angle, elementType, objectsSelected });
        // The toolbar and status bar, added last, are docked first across the full width, and the
        // toolbox then fits between them.
        Controls.AddRange(new Control[] { toolbox, toolbar, statusbar });

        // Label and field pairs, one pair per row. A null field lets the label run the full width
        // as a heading.
        Control[] rows = { lselected, selected, objectType, null, lwallTexture, wallTexture, lceilTexture, ceilTexture, lfloorTexture, floorTexture, lceiling, ceiling, lfloor, floor, positioning, null, lxpos, xpos, lypos, ypos, lzpos, zpos, langle, angle, lelementType, elementType };
        string[] names = { "Object", "", "Wall texture", "Ceiling texture", "Floor texture", "Ceiling", "Floor", "Position", "x", "y", "z", "Angle", "Element type" };
        // Row i/2 sits at y = 5 + 14i, so rows are 28 pixels apart. For i = 4, Wall texture goes
        // at y 61 with its box at x 100.
        for (int i=0; i<rows.Length; i+=2) {
            rows[i].Text = names[i / 2];
            rows[i].SetBounds(5, 5 + i * 14, rows[i + 1] == null ? 215 : 90, 20);
            rows[i + 1]?.SetBounds(100, 5 + i * 14, 120, 20);
        }
        // Placed below the last row, at 5 + 26 * 14 = 369.
        objectsSelected.SetBounds(5, 5 + rows.Length * 14, 215, 150);
        selected.DropDownStyle = ComboBoxStyle.DropDownList;
        // Fires only on a user choice, not when RefreshObjectSelector refills the list.
        selected.SelectionChangeCommitted += new System.EventHandler(pickObject);
        // All four combo boxes commit through editProperty as soon as a value is chosen.
        foreach (ComboBox c in new ComboBox[] { wallTexture, ceilTexture, floorTexture, elementType }) {
            c.DropDownStyle = ComboBoxStyle.DropDownList;
            c.SelectionChangeCommitted += new System.EventHandler(editProperty);
            // The condition ends the loop at once for elementType, so only the texture boxes get
            // "50" to "73". guiDoc.edit parses the chosen text as a number.
            for (int i=50; c != elementType && i<74; i++) {
                c.Items.Add(i.ToString());
            }
        }
        elementType.Items.AddRange(new object[] { "151", "152", "170", "200", "201", "202", "203", "204" });
        // Text boxes commit when focus leaves them.
        foreach (TextBox t in new TextBox[] { ceiling, floor, xpos, ypos, zpos, angle }) {
            t.Leave += new System.EventHandler(editProperty);
        }
        // The panel shows one document at a time, so activating a window refills it from that
        // document.
        MdiChildActivate += (sender, e) => (ActiveMdiChild as guiDoc)?.RefreshObjectSelector();

        ofd.Filter = sfd.Filter = "Tracks (*.hcu)|*.hcu";
        cfd.Filter = "Track sources (*.txt)|*.txt";
    }

    /// <summary>
    /// Builds the File, Edit, View, Compile, Tools and Help menus. Text after a tab is shown at the
    /// right of each entry as its key hint.
    /// </summary>
    private System.Windows.Forms.MainMenu makeMainMenu() {
        System.Windows.Forms.MenuItem[] fileMenuItems, editMenuItems, toolsMenuItems, helpMenuItems;
        System.Windows.Forms.MainMenu mainMenu = null;
        fileMenuItems = null;
        editMenuItems = null;
        System.Windows.Forms.MenuItem[] viewMenuItems = null;
        System.Windows.Forms.MenuItem[] compileMenuItems = null;
        toolsMenuItems = null;
        helpMenuItems = null;

        mainMenu = new MainMenu();

        fileMenuItems = new MenuItem[8];
        fileMenuItems[0] = new MenuItem("&New\tCtrl-N", new System.EventHandler(click_menuFileNew));
        fileMenuItems[1] = new MenuItem("&Open\tCtrl-O", new System.EventHandler(click_menuFileOpen));
        fileMenuItems[2] = new MenuItem("&Save\tCtrl-S", new System.EventHandler(click_menuFileSave));
        fileMenuItems[3] = new MenuItem("&Save As...\tCtrl-A", new System.EventHandler(click_menuFileSaveAs));
        fileMenuItems[4] = new MenuItem("-");
        fileMenuItems[5] = new MenuItem("Launch &HoverRace\tF6", new System.EventHandler(click_menuFileLaunchHoverRace));
        fileMenuItems[6] = new MenuItem("-");
        fileMenuItems[7] = new MenuItem("E&xit\tAlt-F4", new System.EventHandler(click_menuFileExit));

        mainMenu.MenuItems.Add("&File", fileMenuItems);

        editMenuItems = new MenuItem[8];
        editMenuItems[0] = new MenuItem("&Undo\tCtrl-Z", new System.EventHandler(click_menuEditUndo));
        editMenuItems[1] = new MenuItem("&Redo\tCtrl-Y", new System.EventHandler(click_menuEditRedo));
        editMenuItems[2] = new MenuItem("-");
        editMenuItems[3] = new MenuItem("Cu&t\tCtrl-X", new System.EventHandler(click_menuEditCut));
        editMenuItems[4] = new MenuItem("&Copy\tCtrl-C", new System.EventHandler(click_menuEditCopy));
        editMenuItems[5] = new MenuItem("&Paste\tCtrl-V", new System.EventHandler(click_menuEditPaste));
        editMenuItems[6] = new MenuItem("-");
        editMenuItems[7] = new MenuItem("Select &All\tCtrl-A", new System.EventHandler(click_menuEditSelectAll));

        mainMenu.MenuItems.Add("&Edit", editMenuItems);

        viewMenuItems = new MenuItem[5];
        viewMenuItems[0] = new MenuItem("Zoom &In\t+", new System.EventHandler(click_menuViewZoomIn));
        viewMenuItems[1] = new MenuItem("Zoom &Out\t-", new System.EventHandler(click_menuViewZoomOut));
        viewMenuItems[2] = new MenuItem("Zoom...\tZ", new System.EventHandler(click_menuViewZoom));
        viewMenuItems[3] = new MenuItem("-");
        viewMenuItems[4] = new MenuItem("Color scheme...\t", new System.EventHandler(click_menuViewColors));

        mainMenu.MenuItems.Add("&View", viewMenuItems);

        compileMenuItems = new MenuItem[1];
        compileMenuItems[0] = new MenuItem("&Compile Track\tF7", new System.EventHandler(click_menuCompileCompile));

        mainMenu.MenuItems.Add("&Compile", compileMenuItems);

        toolsMenuItems = new MenuItem[7];
        // Each entry's position is the tool number passed to setTool, which guiDoc.OnMouseUp acts
        // on.
        toolsMenuItems[0] = new MenuItem("&Select\tCtrl-1", new System.EventHandler(click_menuToolsSelect));
        toolsMenuItems[1] = new MenuItem("Node &Editor\tCtrl-2", new System.EventHandler(click_menuToolsEditNode));
        toolsMenuItems[2] = new MenuItem("&Move Selection\tCtrl-3", new System.EventHandler(click_menuToolsMoveSelection));
        toolsMenuItems[3] = new MenuItem("Make &Room\tCtrl-4", new System.EventHandler(click_menuToolsMakeRoom));
        toolsMenuItems[4] = new MenuItem("Make &Feature\tCtrl-5", new System.EventHandler(click_menuToolsMakeFeature));
        toolsMenuItems[5] = new MenuItem("Place &Element\tCtrl-6", new System.EventHandler(click_menuToolsPlaceElement));
        toolsMenuItems[6] = new MenuItem("Place &Initial Position\tCtrl-7", new System.EventHandler(click_menuToolsPlaceInitpos));

        mainMenu.MenuItems.Add("&Tools", toolsMenuItems);

        helpMenuItems = new MenuItem[7];
        helpMenuItems[0] = new MenuItem("&Index\tF1", new System.EventHandler(click_menuHelpIndex));
        helpMenuItems[1] = new MenuItem("-");
        helpMenuItems[2] = new MenuItem("&About HoverCAD Unlimited...", new System.EventHandler(click_menuHelpAbout));
        helpMenuItems[3] = new MenuItem("&HoverRace.com", new System.EventHandler(click_menuHelpHoverrace));
        helpMenuItems[4] = new MenuItem("HoverCAD Unlimited &Website", new System.EventHandler(click_menuHelpWebsite));
        helpMenuItems[5] = new MenuItem("-");
        helpMenuItems[6] = new MenuItem("Report a bug...", new System.EventHandler(click_menuHelpReportBug));

        mainMenu.MenuItems.Add("&Help", helpMenuItems);

        return mainMenu;
    }
    
    void makeNewDoc(){
        // The short constructor gives the new document a fresh manager.
        new guiDoc(this, properties).Show();
    }
    
    void click_menuFileNew(object sender, System.EventArgs e){
        makeNewDoc();
    }

    /// <summary>
    /// StringToHGlobalAnsi copies the string into unmanaged memory as null-terminated ANSI bytes,
    /// the form the unmanaged calls take.
    /// </summary>
    static unsafe sbyte* ansi(string s) {
        return (sbyte*)Marshal.StringToHGlobalAnsi(s);
    }

    void click_menuFileOpen(object sender, System.EventArgs e){
        if (ofd.ShowDialog () == DialogResult.Cancel) {
            return;
        }
        openFile(ofd.FileName);
    }

    unsafe void openFile(string name) {
        // A null manager from aab means the file could not be loaded, and no window is made.
        manager* t = Module.aab (ansi (name));
        if (t == null) {
            MessageBox.Show("Cannot open " + name, Text);
            return;
        }
        guiDoc guiDoc = new guiDoc(this, properties, t);
        // The path doubles as the window title and as the target of later saves.
        guiDoc.path = guiDoc.Text = name;
        guiDoc.Show();
    }

    void click_menuFileSave(object sender, System.EventArgs e){
        guiDoc guiDoc = (this.ActiveMdiChild) as guiDoc;
        if (guiDoc != null) saveDoc(guiDoc);
    }

    /// <summary>
    /// Untitled documents ask for a name; others are rewritten at their path. Returns false only
    /// when that dialog is cancelled, which lets askToSave and compile stop.
    /// </summary>
    bool saveDoc(guiDoc guiDoc) {
        if (guiDoc.path == null && sfd.ShowDialog () == DialogResult.Cancel) {
            return false;
        }
        saveAs(guiDoc, guiDoc.path ?? sfd.FileName);
        return true;
    }

    /// <summary>
    /// Used after Save As has filled sfd. The document then keeps the new path.
    /// </summary>
    void saveFile() {
        saveAs((this.ActiveMdiChild) as guiDoc, sfd.FileName);
    }

    unsafe void saveAs(guiDoc guiDoc, string name) {
        guiDoc.save(ansi (name));
        guiDoc.path = guiDoc.Text = name;
    }

    /// <summary>
    /// Walks every child window and asks only about modified ones. No leaves a document unsaved and
    /// Yes saves it. Cancel, or a cancelled save dialog, returns false, so exit is abandoned.
    /// </summary>
    bool askToSave() {
        foreach (Form f in MdiChildren) {
            guiDoc guiDoc = f as guiDoc;
            if (!guiDoc.isModified()) continue;
            DialogResult r = MessageBox.Show("Save changes to " + guiDoc.Text + "?", Text, MessageBoxButtons.YesNoCancel);
            if (r == DialogResult.Cancel || r == DialogResult.Yes && !saveDoc(guiDoc)) return false;
        }
        return true;
    }

    void click_menuFileLaunchHoverRace(object sender, System.EventArgs e){
        // Starts a separate process by bare file name and does not wait for it.
        System.Diagnostics.Process.Start("HoverRace.exe");
    }

    void click_menuEditUndo(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.undo();
    }

    void click_menuEditRedo(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.redo();
    }

    void click_menuEditCut(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.cut();
    }

    void click_menuEditCopy(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.copy();
    }

    void click_menuEditPaste(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.paste();
    }

    void click_menuEditSelectAll(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.selectAll();
    }

    /// <summary>
    /// SelectedIndex matches the order in which RefreshObjectSelector filled the list from cbl.
    /// </summary>
    void pickObject(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.pick(selected.SelectedIndex);
    }

    void editProperty(object sender, System.EventArgs e){
        // Combo boxes always commit. A text box commits on Leave only when its Modified flag is
        // set, so tabbing past an untouched field adds no undo entry. The sender's index in the
        // properties panel tells guiDoc.edit which property changed.
        TextBox t = sender as TextBox;
        if (t == null || t.Modified) {
            ((this.ActiveMdiChild) as guiDoc)?.edit(properties.Controls.IndexOf(sender as Control));
        }
    }

    void click_menuViewZoom(object sender, System.EventArgs e){
        // The dialog is modeless. Its OK button calls handlePrompterResults, which reads the
        // active window at that moment.
        if (this.ActiveMdiChild == null) return;
        new prompter((int)promptIndices.PROMPT_index_zoom, "Zoom", new string[] { "Zoom in percent:" }, new System.EventHandler(handlePrompterResults)).Show();
    }

    void click_menuViewColors(object sender, System.EventArgs e){
        guiDoc guiDoc = (this.ActiveMdiChild) as guiDoc;
        ColorDialog cd = new ColorDialog();
        // New bitmaps start transparent, so the chosen color shows around and behind the drawn
        // track.
        if (guiDoc != null && cd.ShowDialog() == DialogResult.OK) {
            guiDoc.BackColor = cd.Color;
            guiDoc.Refresh();
        }
    }

    void click_menuCompileCompile(object sender, System.EventArgs e){
        guiDoc guiDoc = (this.ActiveMdiChild) as guiDoc;
        // Saving comes first and may itself ask for a name. Cancelling either dialog stops the
        // compile.
        if (guiDoc == null || !saveDoc(guiDoc) || cfd.ShowDialog () == DialogResult.Cancel) {
            return;
        }
        unsafe {
            // The saved path and the chosen output name go to guiDoc.compile, which saves once
            // more before compiling.
            guiDoc.compile(ansi (guiDoc.path), ansi (cfd.FileName));
        }
    }

    void open(string address) {
        // Hands the address to xdg-open, which opens it with the desktop's default program.
        System.Diagnostics.Process.Start("xdg-open", address);
    }

    void click_menuHelpIndex(object sender, System.EventArgs e){
        open("http://www.hoverrace.com/hcu/");
    }

    void click_menuHelpHoverrace(object sender, System.EventArgs e){
        open("http://www.hoverrace.com/");
    }

    void click_menuHelpWebsite(object sender, System.EventArgs e){
        open("http://www.hoverrace.com/hcu/");
    }

    void click_menuHelpReportBug(object sender, System.EventArgs e){
        open("http://www.hoverrace.com/hcu/");
    }

    void click_menuHelpAbout(object sender, System.EventArgs e){
        // Name and version come from the assembly's attributes.
        MessageBox.Show(Application.ProductName + " " + Application.ProductVersion, "About");
    }
    
    void click_menuFileSaveAs(object sender, System.EventArgs e) {
        // Cancel keeps the old path; otherwise saveFile writes to the new one.
        if (sfd.ShowDialog () == DialogResult.Cancel) {
            return;
        }
        saveFile();
    }
    
    void click_menuFileExit(object sender, System.EventArgs e){
        // Exits only when askToSave allows it.
        if (!askToSave ()) return;
        Application.Exit();
    }
    
    /// <summary>
    /// zoom divides the current zoom by its argument, so 0.5 doubles it.
    /// </summary>
    void click_menuViewZoomIn(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.zoom (.5f);
    }
    
    /// <summary>
    /// A divisor of 2 halves the current zoom.
    /// </summary>
    void click_menuViewZoomOut(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.zoom (2);
    }

    /// <summary>
    /// Tools are numbered 0 to 6 in menu order.
    /// </summary>
    void click_menuToolsSelect(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.setTool (0);
    }

    void click_menuToolsEditNode(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.setTool (1);
    }

    void click_menuToolsMoveSelection(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.setTool (2);
    }

    void click_menuToolsMakeRoom(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.setTool (3);
    }

    void click_menuToolsMakeFeature(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.setTool (4);
    }

    void click_menuToolsPlaceElement(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.setTool (5);
    }
    
    void click_menuToolsPlaceInitpos(object sender, System.EventArgs e){
        ((this.ActiveMdiChild) as guiDoc)?.setTool (6);
    }
    
    void handlePrompterResults(object sender, System.EventArgs e){
        prompter p = null;
        Button b = null;
        TextBox tb = null;
        guiDoc guiDoc = null;

        // sender is the OK button, whose parent is the prompter.
        b = sender as Button;
        p = (b.Parent) as prompter;
        // Only the zoom prompt is handled; its single text box is control 1.
        if (p.getId() == (int)promptIndices.PROMPT_index_zoom) {
            tb = (p.Controls[1]) as TextBox;
            guiDoc = (this.ActiveMdiChild) as guiDoc;
            double percentage;
            // Text that is not a number leaves the zoom unchanged, and with no active document
            // nothing happens.
            if (double.TryParse (tb.Text, out percentage)) {
                guiDoc?.zoomPercentage (percentage);
            }
        }
        // The prompter is disposed after OK whatever the outcome.
        p.Dispose();
    }
}
