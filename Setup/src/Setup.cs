/*
 * A single-window installer that unpacks embedded resources into a chosen folder, creates
 * shortcuts and registers an uninstall entry. Main builds the form and wires its buttons, and all
 * the work runs synchronously inside the install button's click handler on the UI thread. St
 * reports progress along the way, Res supplies file bytes and MakeShortcut writes shortcut files.
 * The static fields hold the controls and the state shared between the first click, which
 * installs, and the second click, which finishes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class Setup {
    /// <summary>
    /// Resources are looked up by their exact manifest name, such as "ikona.ico", so each resource
    /// must be embedded under that bare name with no namespace prefix.
    /// </summary>
    private static readonly Assembly Asm = Assembly.GetExecutingAssembly();
    private static readonly Color Navy = Color.FromArgb(31, 56, 100);
    private static readonly Color Red = Color.FromArgb(176, 24, 32);
    private static readonly Color Muted = Color.FromArgb(108, 117, 125);
    private static readonly Color Ok = Color.FromArgb(25, 135, 84);
    private const string AppName = "Doktor PC v 1.0.4.7";
    private const string ExeName = "Selrato Doktor PC.exe";
    /// <summary>
    /// Uninstall key under HKEY_LOCAL_MACHINE; the same path is reused on reinstall, so values are
    /// overwritten rather than duplicated.
    /// </summary>
    private const string Reg = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SelratoDoktorPC";
    /// <summary>
    /// With PreserveSig = false a failing HRESULT becomes an exception, which is why the call in
    /// Main is wrapped in a try block.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void SetCurrentProcessExplicitAppUserModelID(string AppID);
    /// <summary>
    /// Set only after a fully successful install; from then on the install button acts as a finish
    /// button.
    /// </summary>
    private static bool done = false;
    /// <summary>
    /// Stays empty until the target path is computed, and the finish click checks it before
    /// launching.
    /// </summary>
    private static string exeTarget = "";
    private static TextBox tbDir;
    private static CheckBox cbDesktop, cbStart, cbRun;
    private static Label status;
    private static ProgressBar bar;
    private static Button btnInstall, btnCancel, btnBrowse;

    /// <summary>
    /// Returns null when no resource has that name, and callers treat null as an optional file to
    /// skip.
    /// </summary>
    private static byte[] Res(string name) {
        using (Stream s = Asm.GetManifestResourceStream(name)) {
            if (s == null) return null;
            using (MemoryStream ms = new MemoryStream()) { s.CopyTo(ms); return ms.ToArray(); }
        }
    }
    /// <summary>
    /// A negative p updates only the text, which the error path uses with -1. DoEvents lets the
    /// label and bar repaint while the install blocks the UI thread.
    /// </summary>
    private static void St(string t, int p) { status.Text = t; if (p >= 0) bar.Value = Math.Min(100, p); Application.DoEvents(); }

    // Skrot .lnk przez Windows Script Host.
    private static void MakeShortcut(string lnk, string target, string workdir, string desc) {
        // Late-bound COM through the ProgID, so no interop assembly is referenced. If the type is
        // missing, CreateInstance throws and the callers' catch blocks absorb it.
        Type shT = Type.GetTypeFromProgID("WScript.Shell");
        object shell = Activator.CreateInstance(shT);
        object link = shT.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
        Type lt = link.GetType();
        lt.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { target });
        lt.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { workdir });
        // Uses the first icon (index 0) embedded in the target executable.
        lt.InvokeMember("IconLocation", BindingFlags.SetProperty, null, link, new object[] { target + ",0" });
        lt.InvokeMember("Description", BindingFlags.SetProperty, null, link, new object[] { desc });
        lt.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
    }

    [STAThread]
    private static void Main() {
        Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
        // A failure is ignored, so the window still opens without a custom taskbar identity.
        try { SetCurrentProcessExplicitAppUserModelID("Selrato.DoktorPC.Setup"); } catch { }
        Form f = new Form(); f.Text = "Instalator — " + AppName;
        f.StartPosition = FormStartPosition.CenterScreen; f.FormBorderStyle = FormBorderStyle.FixedDialog;
        f.MaximizeBox = false; f.MinimizeBox = true; f.ClientSize = new Size(600, 460);
        f.BackColor = Color.White; f.Font = new Font("Segoe UI", 9.75f);
        // If the icon resource is missing or unreadable, the form keeps the default icon.
        try { byte[] ic = Res("ikona.ico"); if (ic != null) f.Icon = new Icon(new MemoryStream(ic)); } catch { }
        Panel hdr = new Panel(); hdr.SetBounds(0, 0, 600, 92); hdr.BackColor = Color.White; f.Controls.Add(hdr);
        try { byte[] lg = Res("logo.png"); if (lg != null) { PictureBox pb = new PictureBox(); pb.Image = Image.FromStream(new MemoryStream(lg));
              pb.SizeMode = PictureBoxSizeMode.Zoom; pb.SetBounds(20, 14, 210, 64); hdr.Controls.Add(pb); } } catch { }
        Label tl = new Label(); tl.Text = AppName; tl.Font = new Font("Segoe UI Semibold", 15f); tl.ForeColor = Navy;
        tl.AutoSize = true; tl.Location = new Point(244, 22); hdr.Controls.Add(tl);
        Label tg = new Label(); tg.Text = "Narzędzie serwisowe Windows — instalacja"; tg.ForeColor = Muted; tg.AutoSize = true; tg.Location = new Point(246, 54); hdr.Controls.Add(tg);
        Panel line = new Panel(); line.SetBounds(0, 92, 600, 1); line.BackColor = Color.FromArgb(222, 226, 232); f.Controls.Add(line);
        Label info = new Label(); info.Text = "Instalator skopiuje program do wybranego katalogu i utworzy skróty w menu Start oraz (opcjonalnie) na pulpicie. Program wymaga uprawnień administratora do czynności serwisowych.";
        info.SetBounds(22, 108, 556, 46); info.ForeColor = Color.FromArgb(33, 37, 41); f.Controls.Add(info);
        Label lDir = new Label(); lDir.Text = "Katalog instalacji:"; lDir.AutoSize = true; lDir.Location = new Point(22, 162); f.Controls.Add(lDir);
        // The default is a fixed subfolder under Program Files, which normally needs administrator
        // rights to write.
        tbDir = new TextBox(); tbDir.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Selrato Doktor PC");
        tbDir.SetBounds(22, 184, 458, 26); f.Controls.Add(tbDir);
        btnBrowse = new Button(); btnBrowse.Text = "Zmień…"; btnBrowse.SetBounds(486, 183, 92, 28); btnBrowse.FlatStyle = FlatStyle.Flat;
        f.Controls.Add(btnBrowse);
        // The fixed subfolder name is appended to whatever folder is picked, so choosing C:\Tools
        // gives C:\Tools\Selrato Doktor PC.
        btnBrowse.Click += delegate { using (FolderBrowserDialog fbd = new FolderBrowserDialog()) { fbd.Description = "Wybierz katalog instalacji"; fbd.SelectedPath = tbDir.Text; if (fbd.ShowDialog() == DialogResult.OK) tbDir.Text = Path.Combine(fbd.SelectedPath, "Selrato Doktor PC"); } };
        cbDesktop = new CheckBox(); cbDesktop.Text = "Utwórz skrót na pulpicie"; cbDesktop.Checked = true; cbDesktop.AutoSize = true; cbDesktop.Location = new Point(22, 224); f.Controls.Add(cbDesktop);
        cbStart = new CheckBox(); cbStart.Text = "Utwórz skrót w menu Start"; cbStart.Checked = true; cbStart.AutoSize = true; cbStart.Location = new Point(22, 250); f.Controls.Add(cbStart);
        cbRun = new CheckBox(); cbRun.Text = "Uruchom program po instalacji"; cbRun.Checked = true; cbRun.AutoSize = true; cbRun.Location = new Point(22, 276); f.Controls.Add(cbRun);
        status = new Label(); status.SetBounds(22, 312, 556, 22); status.ForeColor = Muted; f.Controls.Add(status);
        bar = new ProgressBar(); bar.SetBounds(22, 336, 556, 16); bar.Style = ProgressBarStyle.Continuous; bar.Minimum = 0; bar.Maximum = 100; f.Controls.Add(bar);
        Label ft = new Label(); ft.Text = "© 2026 Nordvale sp. z o.o. · www.nordvale.example · biuro@nordvale.example"; ft.ForeColor = Muted; ft.Font = new Font("Segoe UI", 8.5f); ft.AutoSize = true; ft.Location = new Point(22, 390); f.Controls.Add(ft);
        btnInstall = new Button(); btnInstall.Text = "Zainstaluj"; btnInstall.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold); btnInstall.FlatStyle = FlatStyle.Flat; btnInstall.FlatAppearance.BorderSize = 0; btnInstall.BackColor = Navy; btnInstall.ForeColor = Color.White; btnInstall.SetBounds(428, 412, 150, 34); f.Controls.Add(btnInstall);
        btnCancel = new Button(); btnCancel.Text = "Anuluj"; btnCancel.FlatStyle = FlatStyle.Flat; btnCancel.SetBounds(308, 412, 110, 34); f.Controls.Add(btnCancel);
        btnCancel.Click += delegate { f.Close(); };
        btnInstall.Click += delegate {
            // Second click after success: launch the installed program if requested, ignoring
            // launch errors, then close.
            if (done) { if (cbRun.Checked && exeTarget != "") { try { Process.Start(exeTarget); } catch { } } f.Close(); return; }
            // Disabling these first prevents a second click or a path edit from re-entering while
            // DoEvents pumps messages mid-install.
            btnInstall.Enabled = false; btnBrowse.Enabled = false; tbDir.Enabled = false;
            string dir = tbDir.Text.Trim();
            try {
                // The process name is matched without the .exe extension. The return inside try
                // skips the catch block, so the controls are restored and the bar reset here by
                // hand.
                if (Process.GetProcessesByName("Selrato Doktor PC").Length > 0) { MessageBox.Show("Zamknij uruchomiony program Doktor PC i spróbuj ponownie.", "Program jest uruchomiony", MessageBoxButtons.OK, MessageBoxIcon.Warning); btnInstall.Enabled = true; btnBrowse.Enabled = true; tbDir.Enabled = true; St("", 0); return; }
                St("", 8); Directory.CreateDirectory(dir);
                exeTarget = Path.Combine(dir, ExeName);
                // Unlike the optional files below, the main executable has no null check, so a
                // missing resource throws and ends in the catch handler.
                St("", 30); File.WriteAllBytes(exeTarget, Res("app.exe"));
                byte[] ic = Res("ikona.ico"); if (ic != null) File.WriteAllBytes(Path.Combine(dir, "ikona.ico"), ic);
                byte[] opis = Res("opis_programu.txt"); if (opis != null) File.WriteAllBytes(Path.Combine(dir, "opis_programu.txt"), opis);
                // The uninstaller path is computed even if its resource is absent, and the
                // registry entry below still points at it.
                string un = Path.Combine(dir, "odinstaluj.exe"); byte[] uninst = Res("odinstaluj.exe"); if (uninst != null) File.WriteAllBytes(un, uninst);
                string[] deps = { "LibreHardwareMonitorLib.dll", "HidSharp.dll" };
                // Library files are copied next to the executable only when present as resources.
                foreach (string d in deps) { byte[] b = Res(d); if (b != null) File.WriteAllBytes(Path.Combine(dir, d), b); }
                St("", 55);
                // skroty
                string desc = "Narzędzie serwisowe Windows — czyszczenie, rejestr, diagnostyka";
                string lnkName = "Doktor PC.lnk";
                // usun stare skroty wszedzie (poprzednia wersja i nowa), by nie dublowac
                Environment.SpecialFolder[] shellDirs = { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.CommonDesktopDirectory, Environment.SpecialFolder.Programs, Environment.SpecialFolder.CommonPrograms };
                // Both the current and the older shortcut names are removed from the per-user and
                // all-users desktop and Start folders. Missing folders are skipped and deletion
                // errors are ignored.
                foreach (Environment.SpecialFolder sf in shellDirs) { string folder = Environment.GetFolderPath(sf); if (string.IsNullOrEmpty(folder)) continue; string[] names = { lnkName, "Selrato Doktor PC.lnk" }; foreach (string nm in names) { string oldLnk = Path.Combine(folder, nm); if (File.Exists(oldLnk)) { try { File.Delete(oldLnk); } catch { } } } }
                if (cbStart.Checked) {
                    try {
                        // The Start menu shortcut goes to the all-users programs folder, and a
                        // failure here does not stop the install.
                        string smLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), lnkName);
                        MakeShortcut(smLnk, exeTarget, dir, desc);
                    } catch { }
                }
                if (cbDesktop.Checked) {
                    try {
                        // The desktop shortcut goes to the current user's desktop, not the shared
                        // one.
                        string dkLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), lnkName);
                        MakeShortcut(dkLnk, exeTarget, dir, desc);
                    } catch { }
                }
                St("", 78);
                // The size counts only the main executable, in whole kilobytes by integer
                // division; for example, 2,500,000 bytes gives 2441. If the length can't be read,
                // the value stays 0.
                int sizeKb = 0; try { sizeKb = (int)(new FileInfo(exeTarget).Length / 1024); } catch { }
                // The path is quoted so that a directory containing spaces still parses as one
                // command.
                string uninstCmd = "\"" + un + "\""; // rejestracja wskazuje na odinstaluj.exe
                // Writing under HKEY_LOCAL_MACHINE generally needs elevation. An exception here
                // reaches the catch handler after the files and shortcuts are already in place.
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(Reg)) {
                    rk.SetValue("DisplayName", AppName); rk.SetValue("DisplayVersion", "1.0.4.7");
                    rk.SetValue("Publisher", "Nordvale sp. z o.o."); rk.SetValue("DisplayIcon", exeTarget + ",0");
                    rk.SetValue("InstallLocation", dir); rk.SetValue("URLInfoAbout", "https://www.nordvale.example");
                    // The quiet variant is the same command with a /quiet argument added.
                    rk.SetValue("UninstallString", uninstCmd); rk.SetValue("QuietUninstallString", uninstCmd + " /quiet");
                    // NoModify and NoRepair set to 1 leave only the uninstall action in the
                    // installed-programs list.
                    rk.SetValue("EstimatedSize", sizeKb, RegistryValueKind.DWord); rk.SetValue("NoModify", 1, RegistryValueKind.DWord); rk.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                }
                // Setting done switches the next click to finish mode, and hiding Cancel leaves
                // that button as the only way forward.
                St("", 100); done = true; status.ForeColor = Ok; btnInstall.Text = "Zakończ"; btnInstall.Enabled = true; btnCancel.Visible = false;
            } catch (Exception ex) { status.ForeColor = Red; St("Błąd instalacji: " + ex.Message, -1); btnInstall.Enabled = true; btnBrowse.Enabled = true; tbDir.Enabled = true; }
        };
        // Runs the message loop until the form closes through Cancel, Finish or the title bar.
        Application.Run(f);
    }
}
