using System.Buffers.Binary;
using Newtonsoft.Json.Linq;

namespace TalviBex.Tests;

/// <summary>The photo, PDF form and signature questions of the survey, on the device.</summary>
public class MediaQuestionTests
{
    /// <summary>
    /// Casey starts a new record for Ann Lee. The script keeps its contact info, its magic questions (the PDF's
    /// fields among them) and the given questions; the screen of the first of these is returned.
    /// </summary>
    private static string At(Phone phone, params int[] questions)
    {
        lock (phone.State)
        {
            var script = phone.State.Petitions[12];
            script["Questions"] = new JArray(script["Questions"].Where(q =>
                (bool)q["Magic"] || (string)q["Type"] == "ContactInfo" || questions.Contains((int)q["Id"])));
        }
        phone.LogIn();
        return phone.Do("tap NEW RECORD", "type FirstName_Entry Ann", "type LastName_Entry Lee", "tap NEXT");
    }

    private static JObject Q(Phone phone, int id) =>
        (JObject)phone.State.Petitions[12]["Questions"].First(q => (int)q["Id"] == id);

    /// <summary>From the summary: submits the survey and returns the answers the server received, by question.</summary>
    private static Dictionary<int, string> Submit(Phone phone)
    {
        Assert.Contains("page HomePage", phone.Do("tap NEXT", "tap SUBMIT"));
        lock (phone.State)
        {
            return phone.State.Answers.Single().Body["Answers"].ToDictionary(a => (int)a["question"], a => (string)a["answer"]);
        }
    }

    private static (int, int) PngSize(byte[] png)
    {
        Assert.Equal("\x89PNG", System.Text.Encoding.Latin1.GetString(png, 0, 4));
        return (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }

    private static string Picture(Phone phone, int number) =>
        Path.Combine(phone.DataDirectory, "external", "files", "Pictures", "TalviBex", $"Picture_{number}.jpg");

    /// <summary>The rear camera takes its supported resolution nearest 800x600 when the script sets none; switching
    /// takes the front camera, and a second picture replaces the first as the answer.</summary>
    [Fact]
    public void PhotoFromEitherCameraIsSavedShownAndSubmitted()
    {
        using var phone = new Phone();
        Assert.Contains("button MyButton: Take Photo", At(phone, 136));
        Assert.Contains("page TakePhoto", phone.Do("tap Take Photo"));
        var screen = phone.Do("tap ×");
        Assert.Contains("label: Photo", screen);
        Assert.DoesNotContain("image MyImage: stream", screen);

        Assert.Contains("image MyImage: stream", phone.Do("tap Take Photo", "tap {fa-Camera}"));
        Assert.Equal((800, 600), PngSize(File.ReadAllBytes(Picture(phone, 1))));
        phone.Do("tap Take Photo", "tap {fa-ArrowsRotate}", "tap {fa-Camera}");
        var picture = File.ReadAllBytes(Picture(phone, 2));
        Assert.Equal((640, 480), PngSize(picture));
        Assert.Contains("label: Has Picture", phone.Do("tap NEXT"));
        Assert.Equal(Convert.ToBase64String(picture), Submit(phone)[136]);
    }

    /// <summary>The camera takes its supported resolution nearest the script's CustomPhotoSettings, a missing side
    /// counting as 600 high.</summary>
    [Fact]
    public void PhotoSizeIsTheCameraResolutionNearestTheScriptSetting()
    {
        using var phone = new Phone();
        lock (phone.State)
        {
            ((JArray)phone.State.Petitions[12]["ScriptProperties"]).Add(new JObject { ["Name"] = "CustomPhotoSettings", ["Value"] = "{\"CustomPhotoResolution\":{\"Width\":1300}}" });
        }
        At(phone, 136);
        phone.Do("tap Take Photo", "tap {fa-Camera}");
        Assert.Equal((1280, 720), PngSize(File.ReadAllBytes(Picture(phone, 1))));
    }

    /// <summary>Next reads the form back: an empty required field stops it with its message. Coming back to the form
    /// finds it filled from the answers and signed again.</summary>
    [Fact]
    public void PdfFormIsFilledSignedCheckedRefilledAndItsFieldsSubmitted()
    {
        using var phone = new Phone();
        var screen = At(phone, 137, 141);
        Assert.Contains("pdf text $PDF_NAME: \n", screen);
        Assert.Contains("pdf checkbox $PDF_AGREE: [ ]", screen);
        Assert.Contains("pdf signature $SIGNATURE1: unsigned", screen);
        Assert.Contains("[toast] Printed name field is required.", phone.Do("tap NEXT"));
        Assert.Contains("[toast] Petition signature field is required.", phone.Do("type $PDF_NAME Ann Lee", "tap NEXT"));

        screen = phone.Do("check $PDF_AGREE", "tap $SIGNATURE1");
        Assert.Contains("popup SignaturePopup", screen);
        Assert.Contains("pdf checkbox $PDF_AGREE: [x]", screen);
        Assert.Contains("[disabled]", phone.Do("draw SignatureContainer 5,5 30,30", "tap Clear", "tap OK"));
        screen = phone.Do("draw SignatureContainer 10,10 60,40 120,20", "tap OK");
        Assert.DoesNotContain("popup SignaturePopup", screen);
        Assert.Contains("pdf signature $SIGNATURE1: signed", screen);

        Assert.Contains("label: Pledge", phone.Do("tap NEXT"));
        screen = phone.Do("tap BACK");
        Assert.Contains("pdf text $PDF_NAME: Ann Lee", screen);
        Assert.Contains("pdf checkbox $PDF_AGREE: [x]", screen);
        Assert.Contains("pdf signature $SIGNATURE1: signed", screen);

        screen = phone.Do("tap NEXT", "tap NEXT");
        Assert.Contains("label: Summary", screen);
        Assert.Contains("label: YES", screen);
        Assert.Contains("label: Has Signature", screen);
        var sent = Submit(phone);
        Assert.Equal(("Ann Lee", "1391"), (sent[138], sent[139]));
        PngSize(Convert.FromBase64String(sent[140]));
    }

    [Fact]
    public void RequiredSignatureClearedIsRefusedAndRedrawnIsSubmitted()
    {
        using var phone = new Phone();
        lock (phone.State)
        {
            Q(phone, 141)["Required"] = true;
        }
        Assert.Contains("label: Sign to pledge your vote", At(phone, 141));
        Assert.Contains("signature SignatureContainer: 1 strokes", phone.Do("draw SignatureContainer 10,10 60,40 120,20"));
        Assert.Contains("signature SignatureContainer: empty", phone.Do("tap CLEAR"));
        var screen = phone.Do("tap NEXT");
        Assert.Contains("[toast] Pledge is a required field.", screen);
        Assert.Contains("label: Pledge\n", screen);

        Assert.Contains("label: Has Signature", phone.Do("draw SignatureContainer 20,30 90,10", "tap NEXT"));
        PngSize(Convert.FromBase64String(Submit(phone)[141]));
    }
}
