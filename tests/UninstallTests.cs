/*
 * Runs the Uninstall program's Main and answers its message boxes. Yes must stop a running process
 * under the program's name and remove the uninstall key and the desktop shortcut, while No must
 * leave the key and the shortcut in place.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class UninstallTests : IDisposable {
  static readonly Type U = Type.GetType("Uninstall, odinstaluj", true);
  readonly string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Doktor PC.lnk");

  public UninstallTests() {
    // The key and an empty shortcut file are created before each test so that their removal or
    // survival can be checked; Dispose clears both either way.
    Registry.LocalMachine.CreateSubKey(Windows.Reg).Dispose();
    Directory.CreateDirectory(Path.GetDirectoryName(lnk)); File.WriteAllText(lnk, "");
  }
  public void Dispose() { Registry.LocalMachine.DeleteSubKeyTree(Windows.Reg, false); File.Delete(lnk); }

  [Fact]
  public void Yes_stops_the_program_and_removes_key_and_shortcut() {
    var app = Windows.FakeApp();
    var th = Windows.Run(U);
    Windows.Answer("Deinstalacja — Doktor PC", DialogResult.Yes);
    Windows.Answer("Deinstalacja zakończona", DialogResult.OK);
    Assert.True(th.Join(20000));
    Assert.Null(Registry.LocalMachine.OpenSubKey(Windows.Reg));
    Assert.False(File.Exists(lnk));
    Assert.True(app.HasExited);
  }

  [Fact]
  public void No_changes_nothing() {
    var th = Windows.Run(U);
    Windows.Answer("Deinstalacja — Doktor PC", DialogResult.No);
    Assert.True(th.Join(20000));
    Assert.NotNull(Registry.LocalMachine.OpenSubKey(Windows.Reg));
    Assert.True(File.Exists(lnk));
  }
}
