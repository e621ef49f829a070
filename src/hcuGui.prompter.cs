/*
 * A small input form with one label and text box per prompt, followed by OK and Cancel. Reading
 * the answers is left to the handler wired to OK, which finds the form through the button's parent
 * and tells prompts apart by id.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Ids that a shared OK handler checks; zoom is the only one.
/// </summary>
enum promptIndices { PROMPT_index_zoom }

class prompter : System.Windows.Forms.Form {
    public System.Windows.Forms.Button ok;

    private int numPrompts;
    private int id;

    /// <summary>
    /// A label and a text box for each prompt, then OK, whose Click goes to handler, and Cancel.
    /// </summary>
    public prompter (int id, string title, string[] prompts, System.EventHandler handler) {
        Button cancel = new Button();
        this.id = id;
        Text = title;
        numPrompts = prompts.Length;
        for (int i=0; i<numPrompts; i++) {
            Controls.Add (new Label());
            // Label i is control 2i and its box is 2i+1, so the first answer is at Controls[1].
            Controls[2 * i].Text = prompts[i];
            Controls[2 * i].SetBounds (5, 5 + i * 25, 120, 20);
            Controls.Add (new TextBox());
            Controls[2 * i + 1].SetBounds (130, 5 + i * 25, 100, 20);
        }
        ok = new Button();
        ok.Text = "OK";
        ok.SetBounds (5, 5 + numPrompts * 25, 80, 25);
        ok.Click += handler;
        cancel.Text = "Cancel";
        cancel.SetBounds (90, 5 + numPrompts * 25, 80, 25);
        cancel.Click += new System.EventHandler(die);
        Controls.Add (ok);
        Controls.Add (cancel);
        // Allows 25 pixels per prompt plus room for the buttons.
        ClientSize = new Size (240, 40 + numPrompts * 25);
    }

    public void die (object sender, System.EventArgs e) {
        // Cancel discards the form without calling the handler.
        this.Dispose();
    }

    public int getId () {
        return id;
    }
}
