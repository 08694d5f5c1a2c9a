using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts a program's Main as the program runs it, and reaches its windows and static fields.
static class Windows {
  public const string Reg = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SelratoDoktorPC";

  public static Thread Run(Type t) {
    var th = new Thread(() => t.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
    th.SetApartmentState(ApartmentState.STA); th.IsBackground = true; th.Start();
    return th;
  }
  public static void Until(Func<bool> ok) {
    for (var sw = Stopwatch.StartNew(); !ok(); Thread.Sleep(50))
      if (sw.ElapsedMilliseconds > 20000) throw new TimeoutException();
  }
  public static Form Find(string text) => Find(x => x.Text == text);
  public static Form Find(Func<Form, bool> which) {
    Form f = null;
    Until(() => (f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => which(x) && x.IsHandleCreated)) != null);
    return f;
  }
  // Answers a dialog or message box (under Mono, an open form captioned as the box) and returns once it is gone.
  // The answer is given again until then: one given before the box's modal loop starts is lost.
  public static void Answer(string caption, DialogResult r) => Answer(x => x.Text == caption, r);
  public static void Answer(Func<Form, bool> which, DialogResult r) {
    Form box = Find(which);
    Until(() => {
      if (!Application.OpenForms.Cast<Form>().Contains(box)) return true;
      try { box.Invoke((Action)(() => box.DialogResult = r)); } catch (ObjectDisposedException) { } catch (InvalidOperationException) { }
      return false;
    });
  }
  public static T Field<T>(Type t, string name) => (T)t.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

  // A native process named "Selrato Doktor PC", the name both programs look for.
  public static Process FakeApp() {
    string exe = Path.Combine(Path.GetTempPath(), "Selrato Doktor PC");
    if (!File.Exists(exe)) File.Copy("/bin/sleep", exe); // keeps the execute bit
    return Process.Start(exe, "60");
  }
}
