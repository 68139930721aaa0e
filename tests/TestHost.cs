using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace PitISRevitInterface.Tests
{
    /// <summary>
    /// Revit's part in a test: the stand-in host application with one saved project open in the UI.
    /// </summary>
    class TestHost
    {
        public readonly string Dir;
        public readonly RevitApplication App;
        public readonly Document Doc;
        public readonly UIApplication UiApp;

        public TestHost()
        {
            Dir = Path.Combine(Path.GetTempPath(), "PitIS.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            App = new RevitApplication();
            Doc = new Document(App, Path.Combine(Dir, "Model.rvt"));
            Doc.Save();
            UiApp = new UIApplication(App);
            UiApp.ActivateDocument(Doc);
        }

        public UIDocument UiDoc
        {
            get { return UiApp.ActiveUIDocument; }
        }

        public Level AddLevel(string name, double elevation)
        {
            Level level = Doc.Add(new Level { Elevation = elevation });
            level.SetName(name);
            return level;
        }

        /// <summary>Runs a job's call inside one transaction, as the platform utilities do.</summary>
        public T InTransaction<T>(Func<T> call)
        {
            Transaction t = new Transaction(Doc, "Test");
            t.Start();
            T result = call();
            if (t.GetStatus() == TransactionStatus.Started) t.Commit();
            return result;
        }
    }

    /// <summary>
    /// Drives a modal dialog as a user would: a timer started before the call finds the form in
    /// Application.OpenForms, lets the test fill its controls and click its button.
    /// </summary>
    static class Dialogs
    {
        public static T Drive<TForm, T>(Func<T> call, Action<TForm> user) where TForm : Form
        {
            Exception error = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                TForm form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                try
                {
                    user(form);
                }
                catch (Exception ex)
                {
                    error = ex;
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                return call();
            }
            finally
            {
                timer.Dispose();
                if (error != null) throw new Exception("Driving " + typeof(TForm).Name + " failed", error);
            }
        }

        public static TControl Find<TControl>(this Form form, string name) where TControl : Control
        {
            return (TControl)form.Controls.Find(name, true).Single();
        }

        public static void Click(this Form form, string name)
        {
            form.Find<Button>(name).PerformClick();
        }
    }

    static class DialogInput
    {
        /// <summary>Selects the entry of a combo box by its shown text, as a user picks it.</summary>
        public static void Pick(this ComboBox combo, string text)
        {
            var texts = combo.Items.Cast<object>().Select(combo.GetItemText).ToList();
            if (!texts.Contains(text)) throw new ArgumentException(combo.Name + " has no entry '" + text + "': " + string.Join("|", texts));
            combo.SelectedIndex = texts.IndexOf(text);
        }
    }
}
