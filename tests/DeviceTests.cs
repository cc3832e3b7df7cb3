/*
 * Runs the add-in end to end against a native helper. The Lcp fixture starts the helper once per
 * test class, and each line written to its input becomes the readings MemoryDllWrapper returns.
 * Each test builds and connects a host as the example does, feeds readings, pumps the Windows
 * Forms message loop and checks the stub view's camera. Dispose feeds still readings, waits for
 * camera dynamics to end and disconnects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Example;
using SolidEdgeAddIn;
using SolidEdgeFramework;
using Xunit;

public sealed class Lcp : IDisposable
{
    public readonly Process Process = Process.Start(new ProcessStartInfo(
        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/native/bin/lcp")) { UseShellExecute = false, RedirectStandardInput = true });

    public void Dispose()
    {
        Process.StandardInput.Close();
        Process.WaitForExit();
    }
}

public sealed class DeviceTests : IClassFixture<Lcp>, IDisposable
{
    readonly Lcp lcp;
    SolidEdgeFramework.Application app;
    View view;
    double[] eye, target, up;
    double scale;
    MyAddIn addIn;

    public DeviceTests(Lcp lcp)
    {
        this.lcp = lcp;
        // Each test starts from zero readings with the foreground flag and button off, so readings
        // left by the previous test cannot move its camera.
        Feed("0 0 0 0 0 0 0 0");
    }

    void Start(DocumentTypeConstants documentType = DocumentTypeConstants.igPartDocument, string environment = "")
    {
        app = Program.CreateHost(documentType, environment);
        view = ((Window)app.ActiveWindow).View;
        eye = view.Eye;
        target = view.Target;
        up = view.Up;
        scale = view.Scale;
        addIn = Program.Connect(app);
        app.RaiseAfterWindowActivate(app.ActiveWindow);
        // A second activation must not start a second timer, and DisconnectionStopsTheOnlyTimer
        // checks that one disconnect leaves the camera still.
        app.RaiseAfterWindowActivate(app.ActiveWindow);
    }

    public void Dispose()
    {
        Feed("0 0 0 0 0 0 1 0");
        Pump(() => !view.Dynamics);
        addIn.OnDisconnection(SeDisconnectMode.seDisconnectAtShutdown);
    }

    /// <summary>
    /// Pumps every 5 ms until done holds or time runs out, then returns done's last value. With ()
    /// =&gt; false it just waits the full time while pumping.
    /// </summary>
    static bool Pump(Func<bool> done, int milliseconds = 3000)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < milliseconds)
        {
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(5);
        }
        return done();
    }

    static string Readings() => string.Join(" ", MemoryDllWrapper.GetTx(), MemoryDllWrapper.GetTy(), MemoryDllWrapper.GetTz(),
        MemoryDllWrapper.GetRx(), MemoryDllWrapper.GetRy(), MemoryDllWrapper.GetRz(),
        MemoryDllWrapper.CheckForeground() ? 1 : 0, MemoryDllWrapper.GetBt1() ? 1 : 0);

    void Feed(string line)
    {
        lcp.Process.StandardInput.WriteLine(line);
        // Initialize is retried on each check, so a library that comes up late still passes, and a
        // line not read back within 3 s fails the test.
        Assert.True(Pump(() => MemoryDllWrapper.Initialize() && Readings() == line), "the device library did not read " + line);
    }

    void AssertCameraUnmoved()
    {
        Assert.Equal(eye, view.Eye);
        Assert.Equal(target, view.Target);
        Assert.Equal(up, view.Up);
    }

    [Fact]
    public void EachGetterReadsItsOwnReading()
    {
        Start();
        Feed("1 -2 3 -4 5 -6 1 0");
        Feed("0 0 0 0 0 0 0 1");
    }

    [Fact]
    public void ActivationStartsTheTimerAndRotationOrbitsTheOriginWithinCameraDynamics()
    {
        Start();
        Feed("0 0 0 1000 2000 3000 1 0");
        // The eye must drop more than 0.1 below z = 10 while staying sqrt(105) from the origin,
        // which is an orbit about the origin, not a zoom.
        Assert.True(Pump(() => view.Eye[2] < eye[2] - 0.1));
        Assert.True(view.Dynamics);
        Assert.Equal(addIn.LengthVector(eye[0], eye[1], eye[2]), addIn.LengthVector(view.Eye[0], view.Eye[1], view.Eye[2]), 9);
        Assert.Equal(scale, view.Scale);
        Feed("0 0 0 0 0 0 1 0");
        Assert.True(Pump(() => !view.Dynamics));
        Assert.Equal(1, view.Updates);
    }

    [Theory]
    [InlineData(DocumentTypeConstants.igDraftDocument, "")]
    [InlineData(DocumentTypeConstants.igPartDocument, "LayoutInPart")]
    public void DraftAndLayoutInPartZoomWithoutRotating(DocumentTypeConstants documentType, string environment)
    {
        Start(documentType, environment);
        Feed("1000 0 0 1000 2000 3000 1 0");
        Assert.True(Pump(() => view.Scale > scale * 1.02));
        // Ticks are counted from the ratio, since each one multiplies by 1.005. A ratio of 1.0253
        // is round(0.02498 / 0.004988) = 5 ticks, and the scale must then equal 1.005^5 times the
        // start to 12 places.
        int ticks = (int)Math.Round(Math.Log(view.Scale / scale) / Math.Log(1.005));
        Assert.Equal(scale * Math.Pow(1.005, ticks), view.Scale, 12);
        AssertCameraUnmoved();
    }

    [Fact]
    public void CameraStaysWhenTheHostIsNotInTheForegroundOrNoWindowIsActive()
    {
        Start();
        Feed("1000 0 0 1000 2000 3000 0 0");
        Pump(() => false, 300);
        app.ActiveWindow = null;
        Feed("1000 0 0 1000 2000 3000 1 0");
        Pump(() => false, 300);
        AssertCameraUnmoved();
        Assert.Equal(scale, view.Scale);
    }

    [Fact]
    public void DisconnectionStopsTheOnlyTimer()
    {
        Start();
        addIn.OnDisconnection(SeDisconnectMode.seDisconnectAtShutdown);
        Feed("1000 0 0 1000 2000 3000 1 0");
        Pump(() => false, 300);
        AssertCameraUnmoved();
        Assert.Equal(scale, view.Scale);
    }
}
