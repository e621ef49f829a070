/*
 * Drives the hcuGui editor window the way a user would, with xUnit facts that open, edit, compile
 * and save tracks. The tests reach the form's private handlers and fields through reflection and
 * check results through the native Module calls. Mouse input is injected after converting map
 * coordinates into client pixels. Modal dialogs are answered by a timer that is armed before the
 * action that shows them. xUnit builds a new instance per fact, so each test gets its own window
 * and temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public unsafe class hcuGuiTests : IDisposable {
    /// <summary>
    /// The fixture holds two rooms, one feature, one element and starts 0 and 1. Room fields, as
    /// the compile and property tests show, are wall texture, ceiling texture, floor texture,
    /// ceiling height, floor height and node count, followed by x y pairs. Element fields are type,
    /// x, y, z and orientation, and start fields are index, x, y, z and orientation.
    /// </summary>
    const string track = "room 72 51 51 4 0 4 0 0 10 0 10 10 0 10\nroom 60 52 53 5 1 4 10 0 20 0 20 10 10 10\nfeature 70 51 51 3 0 4 2 2 4 2 4 4 2 4\nelement 151 15 5 0 90\nstart 0 5 5 0 0\nstart 1 6 6 0 45\n";
    hcuGui g = new hcuGui();
    string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    /// <summary>
    /// Holds the captions of dialogs closed by answer, so tests can count the prompts.
    /// </summary>
    List<string> answered = new List<string>();

    public hcuGuiTests() { g.Show(); }
    public void Dispose() { g.Dispose(); }

    /// <summary>
    /// If the method is missing, GetMethod returns null and Invoke throws NullReferenceException.
    /// Exceptions from the invoked handler arrive wrapped in TargetInvocationException.
    /// </summary>
    static object call(object o, string name, params object[] args) {
        return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
    }
    /// <summary>
    /// Only non-public instance fields are searched. A public name yields null, and the call then
    /// fails.
    /// </summary>
    static T field<T>(object o, string name) {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }
    /// <summary>
    /// Menu handlers get a null sender, so they must not depend on which item raised them.
    /// </summary>
    void menu(string name) { call(g, name, null, EventArgs.Empty); }
    guiDoc doc { get { return (guiDoc)g.ActiveMdiChild; } }
    manager* m { get { return doc.getManager(); } }
    /// <summary>
    /// Indexes the private properties panel by position, so every index used here relies on the
    /// order in which hcuGui adds its controls. Index 24 is the selection list box.
    /// </summary>
    Control panel(int i) { return field<Panel>(g, "properties").Controls[i]; }
    /// <summary>
    /// Returns "" when nothing is selected.
    /// </summary>
    string selection { get { return string.Join(",", ((ListBox)panel(24)).Items.Cast<string>()); } }
    /// <summary>
    /// Returns an unmanaged null-terminated ANSI copy of s.
    /// </summary>
    static sbyte* ansi(string s) { return (sbyte*)Marshal.StringToHGlobalAnsi(s); }

    /// <summary>
    /// Every open reuses t.hcu. Zoom is reset to 100 percent so that one map unit equals one pixel,
    /// which keeps the mouse conversion predictable. The tool numbers used below go from 0 for
    /// select up to 6 for placing start positions.
    /// </summary>
    guiDoc open(string text, int tool = 0) {
        File.WriteAllText(dir + "/t.hcu", text);
        call(g, "openFile", dir + "/t.hcu");
        doc.zoomPercentage(100);
        doc.setTool(tool);
        return doc;
    }

    // Closes the next modal dialog with r, keeping its caption.
    void answer(DialogResult r) {
        // A WinForms timer ticks on the UI thread, so it still fires while a modal dialog's own
        // loop blocks the caller. It must therefore be armed before the call that opens the
        // dialog.
        System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
        t.Tick += (s, e) => {
            // The timer keeps ticking until it finds a modal form. Setting DialogResult closes
            // that form, and disposing the timer makes each answer close exactly one dialog.
            foreach (Form f in Application.OpenForms) if (f.Modal) { answered.Add(f.Text); f.DialogResult = r; t.Dispose(); return; }
        };
        t.Start();
    }

    /// <summary>
    /// Converts map coordinates to client pixels as (x - xOffset) * zoom + curX + 50, truncated
    /// toward zero. For example, with offset 0, curX 0 and zoom 1, map x 15 becomes pixel 65.
    /// </summary>
    void mouse(string what, float x, float y, MouseButtons b = MouseButtons.Left) {
        float z = field<float>(doc, "curXZoom");
        int px = (int)((x - field<float>(doc, "xOffset")) * z) + field<int>(doc, "curX") + 50;
        int py = (int)((y - field<float>(doc, "yOffset")) * z) + field<int>(doc, "curY") + 50;
        // Calls the protected OnMouseDown or OnMouseUp directly, bypassing window messages.
        call(doc, what, new MouseEventArgs(b, 1, px, py, 0));
    }
    void click(float x, float y, MouseButtons b = MouseButtons.Left) { mouse("OnMouseDown", x, y, b); mouse("OnMouseUp", x, y, b); }
    /// <summary>
    /// No move event is sent between press and release, so handlers see only the two end points.
    /// </summary>
    void drag(float x, float y, float toX, float toY) { mouse("OnMouseDown", x, y); mouse("OnMouseUp", toX, toY); }
    /// <summary>
    /// Works only on TextBox controls, because the cast returns null otherwise. Combo boxes are set
    /// through SelectedItem plus a direct editProperty call.
    /// </summary>
    void user(int control, string text) {
        panel(control).Text = text;
        (panel(control) as TextBox).Modified = true;
        call(g, "editProperty", panel(control), EventArgs.Empty);
    }
    string compiled(string text) {
        open(text).compile(ansi(dir + "/t.hcu"), ansi(dir + "/t.txt"));
        return File.ReadAllText(dir + "/t.txt");
    }

    [Fact] public void NewShowsAnEmptyTrackWithItsStartPositions() {
        menu("click_menuFileNew");
        Assert.Equal(0, Module.aax(m) + Module.aay(m) + Module.aaz(m));
        Assert.Equal(10, ((ComboBox)panel(1)).Items.Count);
    }

    [Fact] public void OpenShowsTheTrackOfItsFile() {
        open(track);
        Assert.Equal(dir + "/t.hcu", doc.Text);
        Assert.Equal(new[] { 2, 1, 1 }, new[] { Module.aax(m), Module.aay(m), Module.aaz(m) });
        // Start 1 in track sits at 6 6.
        Assert.Equal(6, Module.ww((point*)Module.aao(m, 1)));
        // A missing file shows one dialog and leaves the window count at one.
        answer(DialogResult.OK);
        call(g, "openFile", dir + "/none.hcu");
        Assert.Single(answered);
        Assert.Single(g.MdiChildren);
    }

    [Fact] public void SaveAsWritesTheTrackUnderItsNewPath() {
        open(track);
        field<SaveFileDialog>(g, "sfd").FileName = dir + "/s.hcu";
        call(g, "saveFile");
        // Enumerable.Range(2, 8) yields starts 2 to 9. The saved file therefore lists all ten
        // start positions, with the absent ones written as zeros.
        Assert.Equal(track + string.Concat(Enumerable.Range(2, 8).Select(i => "start " + i + " 0 0 0 0\n")), File.ReadAllText(dir + "/s.hcu"));
        Assert.Equal(dir + "/s.hcu", doc.path);
    }

    [Fact] public void ExitAsksOnlyAboutModifiedDocuments() {
        // Tool 5 places an element, so click(1, 1) modifies the document. askToSave asks only
        // while the document is modified: Cancel returns false, No returns true, and after a save
        // it returns true without a dialog.
        open(track, 5);
        Assert.True((bool)call(g, "askToSave"));
        click(1, 1);
        answer(DialogResult.Cancel);
        Assert.False((bool)call(g, "askToSave"));
        answer(DialogResult.No);
        Assert.True((bool)call(g, "askToSave"));
        menu("click_menuFileSave");
        Assert.False(doc.isModified());
        Assert.True((bool)call(g, "askToSave"));
        Assert.Equal(2, answered.Count);
    }

    [Fact] public void ZoomInAndOutKeepTheTracksShape() {
        open(track);
        // Each step doubles or halves the zoom on both axes: 1 becomes 2, then 1, then 0.5.
        menu("click_menuViewZoomIn");
        Assert.Equal(2f, field<float>(doc, "curYZoom"));
        menu("click_menuViewZoomOut");
        menu("click_menuViewZoomOut");
        Assert.Equal(.5f, field<float>(doc, "curXZoom"));
        Assert.Equal(.5f, field<float>(doc, "curYZoom"));
    }

    [Fact] public void ZoomPromptTakesAPercentageAndIgnoresText() {
        open(track);
        foreach (string text in new[] { "200", "abc" }) {
            // menu returns while the prompter is still open, so it is shown without blocking.
            // "abc" leaves the zoom at 2, and a prompt answered after its document closes must not
            // throw.
            menu("click_menuViewZoom");
            prompter p = Application.OpenForms.OfType<prompter>().Single();
            p.Controls[1].Text = text;
            p.ok.PerformClick();
            Assert.Equal(2f, field<float>(doc, "curXZoom"));
        }
        menu("click_menuViewZoom");
        doc.Close();
        prompter q = Application.OpenForms.OfType<prompter>().Single();
        q.Controls[1].Text = "50";
        q.ok.PerformClick();
    }

    [Fact] public void ColorSchemeBecomesTheMapsBackground() {
        menu("click_menuFileNew");
        answer(DialogResult.OK);
        menu("click_menuViewColors");
        Assert.Equal(System.Drawing.Color.Black.ToArgb(), doc.BackColor.ToArgb());
    }

    [Fact] public void ViewAndToolsDoNothingWithoutADocument() {
        // With no active document, none of these handlers may throw or open a prompter.
        foreach (string name in "ViewZoomIn ViewZoomOut ViewZoom ViewColors ToolsSelect ToolsEditNode ToolsMoveSelection ToolsMakeRoom ToolsMakeFeature ToolsPlaceElement ToolsPlaceInitpos".Split(' ')) {
            menu("click_menu" + name);
        }
        Assert.Empty(Application.OpenForms.OfType<prompter>());
    }

    [Fact] public void CompileWritesTheGamesTrackSource() {
        string text = compiled("room 72 51 51 4 0 4 10 10 20 10 20 20 10 20\nroom 60 52 53 5 1 4 20 10 30 10 30 20 20 20\nfeature 70 51 51 3 0 3 12 12 14 12 14 14\nelement 151 25 15 0 90\nstart 0 15 15 0 45\n");
        // Room 0's wall 1 runs from (20,10) to (20,20), and room 1's wall 3 runs back from (20,20)
        // to (20,10), giving the entry 0, 1, 1, 3. The feature lies inside room 0, so its Parent
        // is 0. The start at (15,15) falls in section 0 and the element at (25,15) in section 1.
        Assert.Equal("[Room]\nId = 0\nFloor = 0, 1, 51\nCeiling = 4, 1, 51\nWall = 10, 10, 1, 72\nWall = 20, 10, 1, 72\nWall = 20, 20, 1, 72\nWall = 10, 20, 1, 72\n" +
            "[Room]\nId = 1\nFloor = 1, 1, 53\nCeiling = 5, 1, 52\nWall = 20, 10, 1, 60\nWall = 30, 10, 1, 60\nWall = 30, 20, 1, 60\nWall = 20, 20, 1, 60\n" +
            "[Feature]\nId = 0\nParent = 0\nFloor = 0, 1, 51\nCeiling = 3, 1, 51\nWall = 12, 12, 1, 70\nWall = 14, 12, 1, 70\nWall = 14, 14, 1, 70\n" +
            "[Connection_List]\n0, 1, 1, 3\n[Initial_Position]\nSection = 0\nPosition = 15, 15, 0\nOrientation = 45\n" +
            "[Free_Element]\nSection = 1\nPosition = 25, 15, 0\nOrientation = 90\nElement_Type = 1, 151\n", text);
    }

    [Fact] public void OnlyAWallRunningTheOtherWayInANeighbourIsShared() {
        // Room 2's wall from (10,20) to (10,10) runs the same way as room 0's wall, so it is not
        // shared. Room 3 touches room 1 only at the corner (30,20).
        string text = compiled("room 72 51 51 4 0 4 10 10 20 10 20 20 10 20\nroom 72 51 51 4 0 4 20 10 30 10 30 20 20 20\nroom 72 51 51 4 0 4 0 10 0 20 10 20 10 10\nroom 72 51 51 4 0 4 30 20 40 20 40 30 30 30\n");
        Assert.EndsWith("[Connection_List]\n0, 1, 1, 3\n", text);
    }

    [Fact] public void SelectPicksTheObjectUnderThePointer() {
        // At 400 percent zoom, (3,3) lies in both the feature and room 0, and the feature wins.
        // Labels are one-based, so room index 1 shows as "Room 2".
        open(track).zoomPercentage(400);
        click(15, 5);
        Assert.Equal("Element 1", selection);
        click(3, 3);
        Assert.Equal("Feature 1", selection);
        click(18, 8);
        Assert.Equal("Room 2", selection);
        click(50, 50);
        Assert.Equal("", selection);
    }

    [Fact] public void NodeEditorDragsANode() {
        open(track, 1);
        // Node 2 of room 1 is (20,10), the only node at that point.
        drag(20, 10, 22, 12);
        Assert.Equal(22, Module.xw(Module.yi(Module.aak(m, 1), 2)));
        Assert.Equal(12, Module.xy(Module.yi(Module.aak(m, 1), 2)));
    }

    [Fact] public void MoveSelectionMovesTheSelectedObjects() {
        // The drag starts on the unselected element, yet only room index 1 moves, by (2,3): node
        // (10,0) becomes (12,3) while the element stays at x 15.
        open(track, 2).pick(1);
        drag(15, 5, 17, 8);
        Assert.Equal(12, Module.xw(Module.yi(Module.aak(m, 1), 0)));
        Assert.Equal(3, Module.xy(Module.yi(Module.aak(m, 1), 0)));
        Assert.Equal(15, Module.wu((point*)Module.aam(m, 0)));
    }

    [Fact] public void MakeRoomAddsANodeEachClickUntilARightClick() {
        open("", 3);
        // Left clicks add nodes, and the right click ends the room without adding one.
        click(0, 0); click(10, 0); click(10, 10); click(0, 10); click(5, 5, MouseButtons.Right);
        Assert.Equal(4, Module.yk(Module.aak(m, 0)));
        Assert.Equal(10, Module.xy(Module.yi(Module.aak(m, 0), 3)));
        Assert.Equal("", selection);
        Assert.True(doc.isModified());
    }

    [Fact] public void MakeFeatureGoesOnOnceTheTrackHoldsAFeature() {
        open("", 4);
        // After the first feature is closed, three clicks already give the second feature its
        // three nodes without a closing right click.
        click(0, 0); click(5, 0); click(0, 5); click(0, 5, MouseButtons.Right);
        click(20, 20); click(25, 20); click(20, 25);
        Assert.Equal(3, Module.yk((room*)Module.aal(m, 1)));
    }

    [Fact] public void PlaceElementPutsASelectedElementThere() {
        open("", 5);
        click(3, 4);
        Assert.Equal(4, Module.ww((point*)Module.aam(m, 0)));
        Assert.Equal("Element 1", selection);
    }

    [Fact] public void PlaceInitialPositionMovesTheSelectedStartOrTheFirst() {
        open("", 6);
        // With no start selected, the click moves start 0. After pick(2), the next click moves
        // start 2.
        click(3, 4);
        doc.pick(2);
        click(7, 8);
        Assert.Equal(3, Module.wu((point*)Module.aao(m, 0)));
        Assert.Equal(8, Module.ww((point*)Module.aao(m, 2)));
    }

    [Fact] public void PickingShowsTheObjectsPropertiesAlone() {
        open(track).pick(1);
        // Room index 1, "60 52 53 5 1", fills controls 6 to 10 in field order, and 19, the element
        // x box, stays empty.
        Assert.Equal(new[] { "Room 2", "60", "52", "53", "5", "1", "" }, new[] { 2, 6, 7, 8, 9, 10, 19 }.Select(i => panel(i).Text));
        doc.pick(3);
        Assert.Equal(new[] { "", "15", "5", "0", "90", "151" }, new[] { 6, 19, 20, 21, 22, 23 }.Select(i => panel(i).Text));
        Assert.False(doc.isModified());
    }

    [Fact] public void EditingAFieldSetsItOnTheSelection() {
        open(track).pick(0);
        // On room 0, field 10 set to "2" and combo 6 set to "54" turn "72 51 51 4 0" into "54 51
        // 51 4 2".
        user(10, "2");
        ((ComboBox)panel(6)).SelectedItem = "54";
        call(g, "editProperty", panel(6), EventArgs.Empty);
        doc.pick(3);
        user(19, "10");
        Assert.Equal(10, Module.wu((point*)Module.aam(m, 0)));
        menu("click_menuFileSave");
        Assert.StartsWith("room 54 51 51 4 2 4", File.ReadAllText(dir + "/t.hcu"));
    }

    [Fact] public void AnEmptyOrNonNumberFieldChangesNothing() {
        open(track).pick(3);
        // Neither the empty nor the non-numeric text changes x or marks the document modified.
        user(19, "");
        user(19, "abc");
        Assert.Equal(15, Module.wu((point*)Module.aam(m, 0)));
        Assert.False(doc.isModified());
    }

    [Fact] public void UndoAndRedoStepThroughChanges() {
        open("", 5);
        click(1, 1);
        menu("click_menuEditUndo");
        Assert.Equal(0, Module.aaz(m));
        menu("click_menuEditRedo");
        Assert.Equal(1, Module.aaz(m));
        menu("click_menuEditUndo");
        // A fresh change after undo ends the redo path, so the element placed at 2 stays.
        click(2, 2);
        menu("click_menuEditRedo");
        Assert.Equal(2, Module.wu((point*)Module.aam(m, 0)));
    }

    [Fact] public void SelectAllThenCopyAndPasteIntoAnotherDocument() {
        open(track);
        menu("click_menuEditSelectAll");
        // The 14 items are 2 rooms, 1 feature, 1 element and 10 starts. After the paste, the new
        // document's start 1 still reads 0 rather than track's 6.
        Assert.Equal(14, ((ListBox)panel(24)).Items.Count);
        menu("click_menuEditCopy");
        menu("click_menuFileNew");
        menu("click_menuEditPaste");
        Assert.Equal(new[] { 2, 1, 1 }, new[] { Module.aax(m), Module.aay(m), Module.aaz(m) });
        Assert.Equal(0, Module.wu((point*)Module.aao(m, 1)));
    }

    [Fact] public void CutRemovesTheSelectionUntilUndo() {
        open(track).pick(0);
        menu("click_menuEditCut");
        Assert.Equal(1, Module.aax(m));
        menu("click_menuEditUndo");
        Assert.Equal(2, Module.aax(m));
    }

    string ran(string program, string handler) {
        // The stub writes its arguments to ran.tmp and then renames it, so the polling loop never
        // reads a half-written file. The directory is put first on PATH so that process lookup
        // finds the stub before any real program.
        File.WriteAllText(dir + "/" + program, "#!/bin/sh\necho \"$@\" > " + dir + "/ran.tmp && mv " + dir + "/ran.tmp " + dir + "/ran\n");
        System.Diagnostics.Process.Start("chmod", "+x " + dir + "/" + program).WaitForExit();
        Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        File.Delete(dir + "/ran");
        menu(handler);
        // Polls for up to 100 × 50 ms = 5 s. If the stub never runs, ReadAllText throws
        // FileNotFoundException.
        for (int i = 0; i < 100 && !File.Exists(dir + "/ran"); i++) Thread.Sleep(50);
        return File.ReadAllText(dir + "/ran").Trim();
    }

    [Fact] public void LaunchStartsTheGame() {
        // The game is started with no arguments, so the stub records an empty line.
        Assert.Equal("", ran("HoverRace.exe", "click_menuFileLaunchHoverRace"));
    }

    [Fact] public void HelpOpensTheSitesThatItsItemsName() {
        // The Hoverrace item opens the site's root address, and the other three items open the
        // same subpage.
        Assert.Equal("http://www.hoverrace.com/", ran("xdg-open", "click_menuHelpHoverrace"));
        foreach (string item in new[] { "Index", "Website", "ReportBug" }) {
            Assert.Equal("http://www.hoverrace.com/hcu/", ran("xdg-open", "click_menuHelp" + item));
        }
    }

    [Fact] public void AboutShowsTheProgramsNameAndVersion() {
        answer(DialogResult.OK);
        menu("click_menuHelpAbout");
        Assert.Equal(new[] { "About" }, answered);
    }
}
