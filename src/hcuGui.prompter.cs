using System;
using System.Windows.Forms;

class prompter : System.Windows.Forms.Form {
    public System.Windows.Forms.Button ok;

    private int numPrompts;
    private int id;

    /// <summary>
    /// Handler for the prompter's buttons: disposing the form closes it and frees its controls.
    /// </summary>
    public void die (object sender, System.EventArgs e) {
        this.Dispose();
    }

    public int getId () {
        return id;
    }
}
