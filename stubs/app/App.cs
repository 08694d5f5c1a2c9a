// Stand-in for the installed program "Selrato Doktor PC.exe", which is not part of this source:
// a plain window with the program's title and nothing more, so that the installer has something to install and start.
using System;
using System.Windows.Forms;

static class App {
  [STAThread]
  static void Main() {
    Application.Run(new Form { Text = "Doktor PC v 1.0.4.7" });
  }
}
