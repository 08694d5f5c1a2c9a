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
  // Files the installer writes into its folder; only these are deleted.
  static readonly string[] FILES = { "Selrato Doktor PC.exe", "ikona.ico", "opis_programu.txt", "odinstaluj.exe", "LibreHardwareMonitorLib.dll", "HidSharp.dll" };
  [STAThread]
  static void Main() {
    bool quiet=Array.IndexOf(Environment.GetCommandLineArgs(),"/quiet")>0; // QuietUninstallString: no boxes
    try {
      string exe=Process.GetCurrentProcess().MainModule.FileName;
      string dir=Path.GetDirectoryName(exe);
      if(!quiet && MessageBox.Show("Czy na pewno odinstalować Doktor PC v 1.0.4.7?\n\nProgram i jego skróty zostaną usunięte.","Deinstalacja — Doktor PC",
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
      if(!quiet) MessageBox.Show("Doktor PC został odinstalowany.\n\nUstawienia i licencja w folderze Dokumenty pozostają nienaruszone.",
          "Deinstalacja zakończona",MessageBoxButtons.OK,MessageBoxIcon.Information);
      // Usunięcie plików po zakończeniu (cmd czeka chwilę, aż exe się zamknie)
      try {
        // This exe lives in dir and is locked while running, so cmd waits two seconds for it to
        // exit before it deletes the installed files; rmdir then removes the folder only if it is left empty.
        var psi=new ProcessStartInfo("cmd.exe","/c timeout /t 2 >nul & del /f /q \""+string.Join("\" \"",Array.ConvertAll(FILES,n=>Path.Combine(dir,n)))+"\" & rmdir \""+dir+"\"");
        psi.CreateNoWindow=true; psi.UseShellExecute=false; psi.WindowStyle=ProcessWindowStyle.Hidden;
        Process.Start(psi);
      } catch { }
    } catch(Exception ex){
      if(quiet) Environment.ExitCode=1; else MessageBox.Show("Błąd deinstalacji: "+ex.Message,"Deinstalacja — Doktor PC",
          MessageBoxButtons.OK,MessageBoxIcon.Error);
    }
  }
}
