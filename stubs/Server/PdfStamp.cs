// Stand-in for the script's PDF stamp (the form behind the PDFStamp script property): a one-page AcroForm PDF
// written by hand at start, with a text field, a check box and a signature field named after the script's
// question variables ($PDF_NAME, $PDF_AGREE, $SIGNATURE1), since the app matches fields to questions by name.
using System.Text;

namespace TalviBex.Server;

public static class PdfStamp
{
    public static byte[] Build()
    {
        const string page =
            "BT /Helv 20 Tf 72 720 Td (Parks Levy Petition) Tj ET\n" +
            "BT /Helv 11 Tf 72 695 Td (We, the undersigned, support the parks levy.) Tj ET\n" +
            "BT /Helv 12 Tf 72 640 Td (Printed name:) Tj ET\n" +
            "BT /Helv 12 Tf 96 600 Td (I agree to the petition) Tj ET\n" +
            "BT /Helv 12 Tf 72 550 Td (Signature:) Tj ET\n" +
            "0.5 w 170 632 300 22 re 72 596 16 16 re 150 520 300 50 re S\n";
        const string check = "1 w 3 8 m 6 4 l 13 13 l S\n";
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [5 0 R 6 0 R 7 0 R] /NeedAppearances true /DA (/Helv 0 Tf 0 g) /DR << /Font << /Helv 8 0 R >> >> >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /Helv 8 0 R >> >> /Contents 4 0 R /Annots [5 0 R 6 0 R 7 0 R] >>",
            Stream("", page),
            "<< /Type /Annot /Subtype /Widget /FT /Tx /T ($PDF_NAME) /TU (Printed name) /Rect [170 632 470 654] /F 4 /P 3 0 R /DA (/Helv 12 Tf 0 g) /V () /MK << /BC [0 0 0] >> >>",
            "<< /Type /Annot /Subtype /Widget /FT /Btn /T ($PDF_AGREE) /TU (I agree) /Rect [72 596 88 612] /F 4 /P 3 0 R /V /Off /AS /Off /MK << /BC [0 0 0] >> /AP << /N << /Yes 9 0 R /Off 10 0 R >> >> >>",
            "<< /Type /Annot /Subtype /Widget /FT /Sig /T ($SIGNATURE1) /TU (Signature) /Rect [150 520 450 570] /F 4 /P 3 0 R /MK << /BC [0 0 0] >> >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            Stream("/Type /XObject /Subtype /Form /BBox [0 0 16 16] ", check),
            Stream("/Type /XObject /Subtype /Form /BBox [0 0 16 16] ", ""),
        };

        var pdf = new StringBuilder("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
        {
            pdf.Append($"{offset:D10} 00000 n \n");
        }
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    static string Stream(string dictionary, string content) =>
        $"<< {dictionary}/Length {content.Length} >>\nstream\n{content}endstream";
}
