// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1, English_USA = 0, German = 1, Spanish = 2, French = 3, Italian = 4, Dutch = 5, Chinese_Simplified = 6,
        Chinese_Traditional = 7, Japanese = 8, Korean = 9, Russian = 10, Czech = 11, Polish = 12, Hungarian = 13,
        Brazilian_Portuguese = 14, English_GB = 15,
    }

    /// <summary>The host application (partial: other stand-in files add members such as Create).</summary>
    public partial class Application : IDisposable
    {
        internal readonly List<Document> m_documents = new List<Document>();
        private string m_sharedParametersFilename = "";

        /// <summary>Host/test: a new application session.</summary>
        public Application() { }

        /// <summary>
        /// VersionNumber is a settable value that starts at "2024" in this stub, whereas Revit's
        /// Application.VersionNumber is read-only and reports the version of the running host.
        /// </summary>
        public string VersionNumber { get; set; } = "2024";
        /// <summary>
        /// Language is settable and starts at English_USA in this stub, whereas Revit's
        /// Application.Language is read-only and reports the language the host session runs in.
        /// </summary>
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        /// <summary>Internal units (feet).</summary>
        public double ShortCurveTolerance => 0.0026041666666666665;
        public static double MinimumThickness => 0.0026041666666666665;

        /// <summary>Documents open in this session.</summary>
        public DocumentSet Documents { get { var s = new DocumentSet(); foreach (var d in m_documents) s.Insert(d); return s; } }

        /// <summary>Path of the shared parameter file (empty when none is set).</summary>
        public string SharedParametersFilename
        {
            get => m_sharedParametersFilename;
            set => m_sharedParametersFilename = value ?? "";
        }

        /// <summary>Reads the shared parameter file; null when none is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(m_sharedParametersFilename) || !File.Exists(m_sharedParametersFilename)) return null;
            try { return new DefinitionFile(m_sharedParametersFilename); }
            catch (IOException) { return null; }
            catch (FormatException) { return null; }
        }

        public void Dispose() { }
    }

    public class DocumentSet : IEnumerable<Document>
    {
        private readonly List<Document> m_list = new List<Document>();
        public bool Insert(Document d) { if (m_list.Contains(d)) return false; m_list.Add(d); return true; }
        public IEnumerator<Document> GetEnumerator() => m_list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1, ReadOnly = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }
    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
        public ArgumentException(string message, string paramName) : base(message) { ParamName = paramName; }
        public string ParamName { get; }
    }
    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException(string paramName) : base("Value cannot be null.", paramName) { }
    }
    public class ArgumentOutOfRangeException : ArgumentException
    {
        public ArgumentOutOfRangeException(string paramName) : base("The value is out of range.", paramName) { }
    }
    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
}
