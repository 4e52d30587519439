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

    [Fact]
    public void PhotoFromTheRearCameraIsSavedShownAndSubmitted()
    {
        using var phone = new Phone();
        Assert.Contains("button MyButton: Take Photo", At(phone, 136));
        Assert.Contains("page TakePhoto", phone.Do("tap Take Photo"));
        var screen = phone.Do("tap ×");
        Assert.Contains("label: Photo", screen);
        Assert.DoesNotContain("image MyImage: stream", screen);

        Assert.Contains("image MyImage: stream", phone.Do("tap Take Photo", "tap {fa-Camera}"));
        var picture = File.ReadAllBytes(Picture(phone, 1));
        Assert.Equal((800, 600), PngSize(picture));
        Assert.Contains("label: Has Picture", phone.Do("tap NEXT"));
        Assert.Equal(Convert.ToBase64String(picture), Submit(phone)[136]);
    }

    /// <summary>The camera takes its supported resolution nearest the script's CustomPhotoSettings (800x600 when
    /// there are none, a missing side counting as 800 wide or 600 high); switching takes the front camera.</summary>
    [Theory]
    [InlineData("{\"CustomPhotoResolution\":{\"Width\":1920,\"Height\":1080}}", false, 1920, 1080)]
    [InlineData("{\"CustomPhotoResolution\":{\"Width\":1300}}", false, 1280, 720)]
    [InlineData(null, true, 640, 480)]
    public void PhotoSizeIsTheCameraResolutionNearestTheScriptSetting(string settings, bool switchCamera, int width, int height)
    {
        using var phone = new Phone();
        if (settings != null)
        {
            lock (phone.State)
            {
                ((JArray)phone.State.Petitions[12]["ScriptProperties"]).Add(new JObject { ["Name"] = "CustomPhotoSettings", ["Value"] = settings });
            }
        }
        At(phone, 136);
        phone.Do("tap Take Photo");
        if (switchCamera)
        {
            phone.Do("tap {fa-ArrowsRotate}");
        }
        phone.Do("tap {fa-Camera}");
        Assert.Equal((width, height), PngSize(File.ReadAllBytes(Picture(phone, 1))));
    }

    [Fact]
    public void PdfFormIsFilledSignedAndItsFieldsSubmitted()
    {
        using var phone = new Phone();
        var screen = At(phone, 137);
        Assert.Contains("pdf text $PDF_NAME: \n", screen);
        Assert.Contains("pdf checkbox $PDF_AGREE: [ ]", screen);
        Assert.Contains("pdf signature $SIGNATURE1: unsigned", screen);

        screen = phone.Do("type $PDF_NAME Ann Lee", "check $PDF_AGREE", "tap $SIGNATURE1");
        Assert.Contains("popup SignaturePopup", screen);
        Assert.Contains("pdf checkbox $PDF_AGREE: [x]", screen);
        Assert.Contains("[disabled]", phone.Do("draw SignatureContainer 5,5 30,30", "tap Clear", "tap OK"));
        screen = phone.Do("draw SignatureContainer 10,10 60,40 120,20", "tap OK");
        Assert.DoesNotContain("popup SignaturePopup", screen);
        Assert.Contains("pdf signature $SIGNATURE1: signed", screen);

        screen = phone.Do("tap NEXT");
        Assert.Contains("label: Summary", screen);
        Assert.Contains("label: YES", screen);
        Assert.Contains("label: Has Signature", screen);
        var sent = Submit(phone);
        Assert.Equal(("Ann Lee", "1391"), (sent[138], sent[139]));
        PngSize(Convert.FromBase64String(sent[140]));
    }

    /// <summary>Next reads the form back: an empty required field stops it with its message. Coming back to the form
    /// finds it filled from the answers and signed again.</summary>
    [Fact]
    public void PdfNeedsItsRequiredFieldsAndIsRefilledFromTheAnswers()
    {
        using var phone = new Phone();
        At(phone, 137, 141);
        Assert.Contains("[toast] Printed name field is required.", phone.Do("tap NEXT"));
        Assert.Contains("[toast] Petition signature field is required.", phone.Do("type $PDF_NAME Ann Lee", "tap NEXT"));
        phone.Do("check $PDF_AGREE", "tap $SIGNATURE1", "draw SignatureContainer 10,10 60,40", "tap OK");
        Assert.Contains("label: Pledge", phone.Do("tap NEXT"));

        var screen = phone.Do("tap BACK");
        Assert.Contains("pdf text $PDF_NAME: Ann Lee", screen);
        Assert.Contains("pdf checkbox $PDF_AGREE: [x]", screen);
        Assert.Contains("pdf signature $SIGNATURE1: signed", screen);
        Assert.Contains("label: Pledge", phone.Do("tap NEXT"));
    }

    [Fact]
    public void SignatureIsDrawnClearedRedrawnAndSubmitted()
    {
        using var phone = new Phone();
        var screen = At(phone, 141);
        Assert.Contains("label: Sign to pledge your vote", screen);
        Assert.Contains("signature SignatureContainer: empty", screen);
        Assert.Contains("signature SignatureContainer: 1 strokes", phone.Do("draw SignatureContainer 10,10 60,40 120,20"));
        Assert.Contains("signature SignatureContainer: empty", phone.Do("tap CLEAR"));

        Assert.Contains("label: Has Signature", phone.Do("draw SignatureContainer 20,30 90,10", "tap NEXT"));
        PngSize(Convert.FromBase64String(Submit(phone)[141]));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ClearedSignatureIsRefusedOnlyWhenRequired(bool required)
    {
        using var phone = new Phone();
        lock (phone.State)
        {
            Q(phone, 141)["Required"] = required;
        }
        At(phone, 141);
        var screen = phone.Do("draw SignatureContainer 10,10 60,40", "tap CLEAR", "tap NEXT");
        Assert.Equal(required, screen.Contains("[toast] Pledge is a required field."));
        Assert.Equal(required, screen.Contains("label: Pledge\n"));
        Assert.DoesNotContain("Has Signature", screen);
    }
}
