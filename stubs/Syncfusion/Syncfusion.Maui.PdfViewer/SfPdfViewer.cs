// Stand-in for Syncfusion.Maui.PdfViewer's SfPdfViewer: loads the document given as DocumentSource, lists its form
// fields, keeps what is typed, ticked and signed in them, and saves it all to a PDF. TapFormField is a finger's tap.
using Microsoft.Maui.Controls;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Maui.PdfViewer;

public class SfPdfViewer : View
{
    public static readonly BindableProperty DocumentSourceProperty = BindableProperty.Create(nameof(DocumentSource), typeof(object), typeof(SfPdfViewer), null,
        propertyChanged: (bindable, oldValue, newValue) => ((SfPdfViewer)bindable).Load(newValue));

    PdfLoadedDocument document;

    public event EventHandler DocumentLoaded;
    public event EventHandler<AnnotationEventArgs> AnnotationAdded;
    public event EventHandler<AnnotationEventArgs> AnnotationSelected;
    public event EventHandler<FormFieldModalViewAppearingEventArgs> SignatureModalViewAppearing;

    /// <summary>A Stream (read from its position) or a byte[] holding the PDF.</summary>
    public object DocumentSource { get => GetValue(DocumentSourceProperty); set => SetValue(DocumentSourceProperty, value); }

    public bool ShowToolbars { get; set; } = true;
    public bool ShowScrollHead { get; set; } = true;

    public IReadOnlyList<FormField> FormFields { get; private set; } = [];

    void Load(object source)
    {
        document = source == null ? null : new PdfLoadedDocument(source as Stream ?? new MemoryStream((byte[])source));
        FormFields = document == null ? [] : document.Form.Fields.Select(FormField.Create).Where(f => f != null).ToList();
        foreach (var field in FormFields)
            field.Viewer = this;
        if (document != null)
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Writes the document with the fields' values and each signature drawn in its field; nothing when no
    /// document is loaded.</summary>
    public void SaveDocument(Stream stream)
    {
        if (document == null)
            return;
        var saved = new MemoryStream();
        document.Save(saved);
        saved.Position = 0;
        var signed = new PdfLoadedDocument(saved);
        foreach (var field in FormFields.OfType<SignatureFormField>().Where(f => f.Signature != null))
            signed.Form.Fields[field.Field.Index].DrawImage(field.Signature.Image);
        signed.Save(stream);
    }

    /// <summary>A tap on a field: a check box toggles; a signed signature field selects its stamp; an unsigned one asks
    /// SignatureModalViewAppearing first (the built-in signature dialog it would open has no stand-in: src cancels it).
    /// Text is typed by setting TextFormField.Text.</summary>
    public void TapFormField(FormField field)
    {
        if (field is CheckboxFormField checkbox)
            checkbox.IsChecked = !checkbox.IsChecked;
        else if (field is SignatureFormField { Signature: not null } signedField)
            AnnotationSelected?.Invoke(this, new AnnotationEventArgs(signedField.Signature));
        else if (field is SignatureFormField)
            SignatureModalViewAppearing?.Invoke(this, new FormFieldModalViewAppearingEventArgs(field));
    }

    internal void OnAnnotationAdded(Annotation annotation) => AnnotationAdded?.Invoke(this, new AnnotationEventArgs(annotation));
}

public abstract class FormField
{
    internal PdfLoadedField Field;
    internal SfPdfViewer Viewer;

    internal static FormField Create(PdfLoadedField field) => field switch
    {
        PdfLoadedTextBoxField => new TextFormField { Field = field },
        PdfLoadedCheckBoxField => new CheckboxFormField { Field = field },
        PdfLoadedSignatureField => new SignatureFormField { Field = field },
        _ => null,
    };

    public string Name => Field.Name;

    /// <summary>1-based.</summary>
    public int PageNumber => Field.PageIndex + 1;
}

public class TextFormField : FormField
{
    public string Text { get => ((PdfLoadedTextBoxField)Field).Text; set => ((PdfLoadedTextBoxField)Field).Text = value; }
}

public class CheckboxFormField : FormField
{
    public bool IsChecked { get => ((PdfLoadedCheckBoxField)Field).Checked; set => ((PdfLoadedCheckBoxField)Field).Checked = value; }
}

public class SignatureFormField : FormField
{
    StampAnnotation signature;

    /// <summary>The stamp shown in the field (fitted to the field's rectangle); null removes it.</summary>
    public StampAnnotation Signature
    {
        get => signature;
        set
        {
            signature = value;
            if (value != null)
                Viewer.OnAnnotationAdded(value);
        }
    }
}

public abstract class Annotation
{
    public string Name { get; set; }
}

public class StampAnnotation : Annotation
{
    /// <summary>Takes the whole image from the stream. Placed in a signature field, the stamp fills the field, whatever
    /// page and bounds are given here.</summary>
    public StampAnnotation(Stream stream, int pageNumber, RectF bounds)
    {
        var image = new MemoryStream();
        if (stream.CanSeek)
            stream.Position = 0;
        stream.CopyTo(image);
        Image = image.ToArray();
    }

    internal byte[] Image { get; }

    public bool IsSignature { get; set; }
}

public class AnnotationEventArgs : EventArgs
{
    internal AnnotationEventArgs(Annotation annotation) => Annotation = annotation;

    public Annotation Annotation { get; }
}

public class FormFieldModalViewAppearingEventArgs : EventArgs
{
    internal FormFieldModalViewAppearingEventArgs(FormField formField) => FormField = formField;

    public bool Cancel { get; set; }

    public FormField FormField { get; }
}
