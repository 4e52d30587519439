// Stand-in for Syncfusion.Pdf's PdfLoadedDocument and PdfLoadedForm: a PDF read from a stream, its AcroForm fields
// read and written through PDFsharp, and saved back to a stream.
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Snippets.Font;
using Syncfusion.Pdf.Interactive;

namespace Syncfusion.Pdf.Parsing;

public class PdfLoadedDocument
{
    static PdfLoadedDocument()
    {
        // PDFsharp makes a font for each text field it reads, and finds no font on Linux by itself.
        GlobalFontSettings.FallbackFontResolver ??= new FailsafeFontResolver();
    }

    internal PdfDocument Document;
    readonly Stream file;

    /// <summary>Reads the PDF from the stream's position to its end.</summary>
    public PdfLoadedDocument(Stream file)
    {
        this.file = file;
        var bytes = new MemoryStream();
        file.CopyTo(bytes);
        bytes.Position = 0;
        Document = PdfReader.Open(bytes, PdfDocumentOpenMode.Modify);
        Form = new PdfLoadedForm(this);
    }

    public PdfLoadedForm Form { get; }

    /// <summary>Writes the whole PDF at the stream's position.</summary>
    public void Save(Stream stream)
    {
        var bytes = new MemoryStream();
        Document.Save(bytes, false);
        stream.Write(bytes.ToArray());
        // PDFsharp saves a document once: the saved bytes become the document that later edits change.
        bytes.Position = 0;
        Document = PdfReader.Open(bytes, PdfDocumentOpenMode.Modify);
    }

    /// <summary>Closes the document; completely also closes the stream it was read from.</summary>
    public void Close(bool completely)
    {
        Document.Close();
        if (completely)
            file.Dispose();
    }
}

public class PdfLoadedForm
{
    internal PdfLoadedForm(PdfLoadedDocument document)
    {
        var fields = document.Document.AcroForm?.Fields;
        Fields = Enumerable.Range(0, fields?.Count ?? 0).Select(i => PdfLoadedField.Create(document, i, fields[i])).ToList();
    }

    /// <summary>The form's top-level fields, in the document's order.</summary>
    public IReadOnlyList<PdfLoadedField> Fields { get; }
}
