using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The dialogs are modal and share the one message loop, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace awrevit.Tests
{
  public static class dialogs
  {
    /// <summary>
    /// Runs show while a handler applies change to each modal dialog and presses its OK button.
    /// </summary>
    public static T answer<T>(Action<Form> change, Func<T> show)
    {
      EventHandler press_ok = (sender, e) =>
      {
        Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
        if (form == null) return;
        change(form);
        ((Button)form.AcceptButton).PerformClick();
      };
      Application.Idle += press_ok;
      try
      {
        return show();
      }
      finally
      {
        Application.Idle -= press_ok;
      }
    }
  }
}
