// Stand-in for the ERP host: what actions hand back to the UI (messages, reports) and print parameters.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Soneta.Business.UI
{
    /// <summary>A message shown to the user.</summary>
    public class MessageBoxInformation
    {
        public MessageBoxInformation(string caption) { }
        public string Text { get; set; }
        public override string ToString() => Text;
    }

    public enum AspxSource { File }
    public enum ReportResultFormat { PDF }

    /// <summary>A report to print: its template, the rows of DataType in the Context, and what to do with the output.</summary>
    public class ReportResult
    {
        public AspxSource TemplateFileSource { get; set; }
        public string TemplateFileName { get; set; }
        public ReportResultFormat Format { get; set; }
        public Type DataType { get; set; }
        public Context Context { get; set; }
        public Func<Stream, object> OutputHandler { get; set; }

        /// <summary>
        /// The stand-in's plain renderer: no template is run; the output is the text of the template's
        /// name and format and one line per row of DataType in the context (the row or the selected
        /// rows). The stream goes to the OutputHandler, whose answer is returned (the bytes without one).
        /// </summary>
        public object Render()
        {
            var rows = Context?[DataType] is object row ? new[] { row }
                : (Context?[DataType.MakeArrayType()] as Array)?.Cast<object>().ToArray() ?? new object[0];
            var text = new StringBuilder(TemplateFileName + " (" + Format + ")\n");
            foreach (var r in rows) text.Append(r.GetType().Name + ": " + r + "\n");
            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            return OutputHandler == null ? bytes : OutputHandler(new MemoryStream(bytes));
        }
    }

    /// <summary>Print parameters of a trade document, read by its printout from the context.</summary>
    public class ParametryWydrukuDokumentu : ContextBase
    {
        public ParametryWydrukuDokumentu(Context context) : base(context) { }
    }
}
