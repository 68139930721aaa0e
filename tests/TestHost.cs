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
            // GlobalStrings.UserPath (the shared parameter file's folder) falls back to the user's data folder: one per test.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir);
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

        /// <summary>Runs a call inside one transaction, as the platform utilities do.</summary>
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

        /// <summary>Selects the entry of a combo box by its shown text, as a user picks it.</summary>
        public static void Pick(this ComboBox combo, string text)
        {
            var texts = combo.Items.Cast<object>().Select(combo.GetItemText).ToList();
            if (!texts.Contains(text)) throw new ArgumentException(combo.Name + " has no entry '" + text + "': " + string.Join("|", texts));
            combo.SelectedIndex = texts.IndexOf(text);
        }
    }

    static class TestModel
    {
        /// <summary>Revit's part: a model element of the category on the level, a 2 x 1 x 1 ft box from x.</summary>
        public static Element AddBoxElement(this TestHost host, BuiltInCategory category, Level level, double x)
        {
            Element element = host.Doc.Add(new Element());
            element.SetCategory(category);
            element.SetLevelId(level.Id);
            element.HostBoundingBox = new BoundingBoxXYZ { Min = new XYZ(x, 0, 0), Max = new XYZ(x + 2, 1, 1) };
            return element;
        }

        /// <summary>Revit's part: a floor plan of the level, the active view of the document.</summary>
        public static ViewPlan ShowPlan(this TestHost host, Level level)
        {
            ViewPlan plan = new ViewPlan(host.Doc, level);
            host.Doc.ActiveView = plan;
            return plan;
        }
    }
}
