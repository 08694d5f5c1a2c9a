/*
 * Drives the Setup program's installer window and checks what it leaves on disk and in the
 * registry. The constructor resets Setup's static state, starts its Main on an STA thread and
 * waits for the window. Dispose closes the window if it is still open, waits for the thread, and
 * removes the uninstall key and the temporary folder. Controls are private static fields read by
 * reflection, and the tests read or change them only through the form's Invoke, so that work runs
 * on the window's thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class SetupTests : IDisposable {
  static readonly Type S = Type.GetType("Setup, Setup", true);
  /// <summary>
  /// A random folder under the temp path keeps runs apart; Dispose deletes that random parent, not
  /// only the program folder.
  /// </summary>
  readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Selrato Doktor PC");
  readonly Thread th;
  readonly Form form;

  public SetupTests() {
    // Static fields outlive a test in this process, so done is set back to false before Main runs
    // again.
    S.GetField("done", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    th = Windows.Run(S);
    form = Windows.Find("Instalator — Doktor PC v 1.0.4.7");
  }
  public void Dispose() {
    // Invoke needs a live UI thread, so closing is skipped once Main has returned.
    if (th.IsAlive) form.Invoke((Action)form.Close);
    Assert.True(th.Join(20000));
    // Passing false makes a missing key no error, as after a refused install.
    Registry.LocalMachine.DeleteSubKeyTree(Windows.Reg, false);
    if (Directory.Exists(dir)) Directory.Delete(Path.GetDirectoryName(dir), true);
  }
  T Get<T>(Func<T> read) => (T)form.Invoke(read);
  T Control<T>(string name) => Windows.Field<T>(S, name);
  /// <summary>
  /// BeginInvoke returns at once, so a click that opens a modal box or starts a long step does not
  /// block the test.
  /// </summary>
  void Click(string button) => form.BeginInvoke((Action)Control<Button>(button).PerformClick);
  void Install(bool run) {
    form.Invoke((Action)(() => { Control<TextBox>("tbDir").Text = dir; Control<CheckBox>("cbRun").Checked = run; }));
    Click("btnInstall");
    // The install button's caption turning to Zakończ marks the end of installing.
    Windows.Until(() => Get(() => Control<Button>("btnInstall").Text) == "Zakończ");
  }

  [Fact]
  public void Install_writes_the_payload_and_the_uninstall_key() {
    Assert.True(Get(() => form.Controls[0].Controls.OfType<PictureBox>().Any()));
    Install(false);
    Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.exe")), File.ReadAllBytes(Path.Combine(dir, "Selrato Doktor PC.exe")));
    foreach (var f in new[] { "odinstaluj.exe", "ikona.ico", "opis_programu.txt", "HidSharp.dll" }) Assert.True(File.Exists(Path.Combine(dir, f)), f);
    using (var rk = Registry.LocalMachine.OpenSubKey(Windows.Reg)) {
      Assert.Equal("Doktor PC v 1.0.4.7", rk.GetValue("DisplayName"));
      Assert.Equal(dir, rk.GetValue("InstallLocation"));
      Assert.Equal("\"" + Path.Combine(dir, "odinstaluj.exe") + "\"", rk.GetValue("UninstallString"));
    }
    // The same button now finishes and ends Main.
    Click("btnInstall");
    Assert.True(th.Join(20000));
  }

  [Fact]
  public void Finish_with_run_ticked_starts_the_installed_program() {
    Install(true);
    Click("btnInstall");
    string exe = Path.Combine(dir, "Selrato Doktor PC.exe"), proc = null;
    // Finds the started program by scanning /proc for a command line that holds its path; entries
    // that vanish mid-read throw IOException and are skipped.
    Windows.Until(() => (proc = Directory.GetDirectories("/proc").FirstOrDefault(d => {
      try { return File.ReadAllText(d + "/cmdline").Contains(exe); } catch (IOException) { return false; } })) != null);
    System.Diagnostics.Process.GetProcessById(int.Parse(Path.GetFileName(proc))).Kill();
    Assert.True(th.Join(20000));
  }

  [Fact]
  public void Change_puts_the_program_folder_under_the_picked_one() {
    string picked = Path.GetTempPath().TrimEnd('/');
    form.Invoke((Action)(() => Control<TextBox>("tbDir").Text = picked));
    Click("btnBrowse");
    // The folder dialog is the one open form other than the installer window.
    Windows.Answer(f => f != form, DialogResult.OK);
    Windows.Until(() => Get(() => Control<TextBox>("tbDir").Text) == Path.Combine(picked, "Selrato Doktor PC"));
  }

  [Fact]
  public void Empty_folder_shows_the_error_and_gives_the_controls_back_then_cancel_closes() {
    // A single space stands for an empty folder.
    form.Invoke((Action)(() => Control<TextBox>("tbDir").Text = " "));
    Click("btnInstall");
    Windows.Until(() => Get(() => Control<Label>("status").Text).StartsWith("Błąd instalacji:"));
    Assert.True(Get(() => Control<Button>("btnInstall").Enabled && Control<TextBox>("tbDir").Enabled));
    Click("btnCancel");
    Assert.True(th.Join(20000));
  }

  [Fact]
  public void Running_program_is_refused_and_nothing_is_installed() {
    var app = Windows.FakeApp();
    try {
      form.Invoke((Action)(() => Control<TextBox>("tbDir").Text = dir));
      Click("btnInstall");
      // FakeApp's process carries the program's name, so the install is refused with this box.
      Windows.Answer("Program jest uruchomiony", DialogResult.OK);
      Windows.Until(() => Get(() => Control<Button>("btnInstall").Enabled));
      Assert.False(Directory.Exists(dir));
      Assert.Null(Registry.LocalMachine.OpenSubKey(Windows.Reg));
    } finally { app.Kill(); }
  }
}
