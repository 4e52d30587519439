// Stand-in for Syncfusion.Pdf's form fields of a loaded document: each one reads and writes its AcroForm field of the
// document's current PDFsharp copy, found by its place in the form's field list.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Advanced;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Pdf.Interactive;

public abstract class PdfField
{
    public abstract string Name { get; }
}

public class PdfLoadedField : PdfField
{
    readonly PdfLoadedDocument document;

    internal PdfLoadedField(PdfLoadedDocument document, int index)
    {
        this.document = document;
        Index = index;
    }

    internal static PdfLoadedField Create(PdfLoadedDocument document, int index, PdfAcroField field) => field switch
    {
        PdfTextField => new PdfLoadedTextBoxField(document, index),
        PdfCheckBoxField => new PdfLoadedCheckBoxField(document, index),
        PdfSignatureField => new PdfLoadedSignatureField(document, index),
        _ => new PdfLoadedField(document, index),
    };

    internal int Index { get; }

    internal PdfAcroField Field => document.Document.AcroForm.Fields[Index];

    public override string Name => Field.Name;

    public bool ReadOnly { get => Field.ReadOnly; set => Field.ReadOnly = value; }

    /// <summary>The field's first widget: the field itself, or its first kid.</summary>
    PdfDictionary Widget => (Field.Elements.GetArray("/Kids")?.Elements[0] as PdfReference)?.Value as PdfDictionary ?? Field;

    /// <summary>The 0-based page whose annotations hold the field's widget.</summary>
    internal int PageIndex
    {
        get
        {
            var pages = document.Document.Pages;
            for (int i = 0; i < pages.Count; i++)
                if (pages[i].Elements.GetArray("/Annots")?.Elements.OfType<PdfReference>().Any(r => r.Value == Widget) == true)
                    return i;
            return 0;
        }
    }

    /// <summary>Draws an image (PNG, JPEG) on the field's page, as large as fits the field's rectangle, centred.</summary>
    internal void DrawImage(byte[] image)
    {
        var page = document.Document.Pages[PageIndex];
        var rect = Widget.Elements.GetRectangle("/Rect");
        var picture = XImage.FromStream(new MemoryStream(image));
        double scale = Math.Min(rect.Width / picture.PixelWidth, rect.Height / picture.PixelHeight);
        double width = picture.PixelWidth * scale, height = picture.PixelHeight * scale;
        using var graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
        graphics.DrawImage(picture, rect.X1 + (rect.Width - width) / 2, page.Height.Point - rect.Y2 + (rect.Height - height) / 2, width, height);
    }
}

public class PdfLoadedTextBoxField : PdfLoadedField
{
    internal PdfLoadedTextBoxField(PdfLoadedDocument document, int index) : base(document, index) { }

    public string Text { get => ((PdfTextField)Field).Text; set => ((PdfTextField)Field).Text = value; }
}

public class PdfLoadedCheckBoxField : PdfLoadedField
{
    internal PdfLoadedCheckBoxField(PdfLoadedDocument document, int index) : base(document, index) { }

    public bool Checked { get => ((PdfCheckBoxField)Field).Checked; set => ((PdfCheckBoxField)Field).Checked = value; }
}

public class PdfLoadedSignatureField : PdfLoadedField
{
    internal PdfLoadedSignatureField(PdfLoadedDocument document, int index) : base(document, index) { }
}
