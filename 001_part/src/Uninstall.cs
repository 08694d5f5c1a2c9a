using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// Uninstaller entry point: confirms with the user, stops the app, deletes shortcuts and the
/// uninstall registry key, then hands folder deletion to a detached cmd.
/// </summary>
static class Uninstall {
  static readonly string[] LNKS = { "Doktor PC.lnk", "Selrato Doktor PC.lnk" };
  [STAThread]
  static void Main() {
    try {
      string exe=Process.GetCurrentProcess().MainModule.FileName;
      string dir=Path.GetDirectoryName(exe);
      if(MessageBox.Show("Czy na pewno odinstalować Doktor PC v 1.0.4.7?\n\nProgram i jego skróty zostaną usunięte.","Deinstalacja — Doktor PC",
          MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=DialogResult.Yes) return;
      foreach(var p in Process.GetProcessesByName("Selrato Doktor PC")){
        // Gives the app 2.5 s to close on its own before killing it; a process that already exited
        // just throws into the empty catch.
        try{ p.CloseMainWindow(); if(!p.WaitForExit(2500)) p.Kill(); }catch{}
      }
      Environment.SpecialFolder[] specials={
        Environment.SpecialFolder.DesktopDirectory,
        Environment.SpecialFolder.CommonDesktopDirectory,
        Environment.SpecialFolder.Programs,
        Environment.SpecialFolder.CommonPrograms };
      // Checks both user and all-users desktop and Start-menu folders, since either location may
      // hold the shortcuts; a missing file is skipped.
      foreach(var sf in specials) foreach(var l in LNKS){
        try{ var s=Path.Combine(Environment.GetFolderPath(sf),l);
             if(File.Exists(s)) File.Delete(s); }catch{}
      }
      try{ Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SelratoDoktorPC",false); }catch{}
      // Usunięcie plików po zakończeniu (cmd czeka chwilę, aż exe się zamknie)
      try {
        // This exe lives in dir and is locked while running, so cmd waits two seconds for it to
        // exit before rmdir removes the whole folder.
        var psi=new ProcessStartInfo("cmd.exe","/c timeout /t 2 >nul & rmdir /s /q \""+dir+"\"");
        psi.CreateNoWindow=true; psi.UseShellExecute=false; psi.WindowStyle=ProcessWindowStyle.Hidden;
        Process.Start(psi);
      } catch { }
      MessageBox.Show("Doktor PC został odinstalowany.\n\nUstawienia i licencja w folderze Dokumenty pozostają nienaruszone.",
          "Deinstalacja zakończona",MessageBoxButtons.OK,MessageBoxIcon.Information);
    } catch(Exception ex){
      MessageBox.Show("Błąd deinstalacji: "+ex.Message,"Deinstalacja — Doktor PC",
          MessageBoxButtons.OK,MessageBoxIcon.Error);
    }
  }
}
