/*
 * Tests MyAddIn without a host: its registration hooks against ClassesRoot, and its vector helpers
 * with hand-worked numbers. Unregistering must delete the whole class key tree, not just its
 * values.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using SolidEdgeAddIn;
using Xunit;

public class AddInTests
{
    readonly MyAddIn addIn = new MyAddIn();

    [Fact]
    public void RegisterWritesWhatOnRegisterPassesAndUnregisterRemovesIt()
    {
        string classKey = @"CLSID\" + typeof(MyAddIn).GUID.ToString("B");
        MyAddIn.OnRegister(typeof(MyAddIn));
        using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(classKey))
        {
            Assert.Equal("Solid Edge Addin in .NET 4.0.", key.GetValue(""));
            Assert.Equal(1, key.GetValue("AutoConnect"));
            Assert.Equal("SolidEdge.Community.AddInDemo.MyAddIn", key.OpenSubKey("ProgID").GetValue(""));
            // Both sides are sorted, so the check does not rest on the order GetSubKeyNames
            // returns.
            Assert.Equal(new[] { SolidEdgeSDK.EnvironmentCategories.Application, SolidEdgeSDK.EnvironmentCategories.AllDocumentEnvrionments }.OrderBy(g => g),
                key.OpenSubKey("Implemented Categories").GetSubKeyNames().Select(Guid.Parse).OrderBy(g => g));
        }
        MyAddIn.OnUnregister(typeof(MyAddIn));
        Assert.Null(Registry.ClassesRoot.OpenSubKey(classKey));
    }

    [Fact]
    public void RotateKeepsLengthAndTurnsAQuarterTurnAboutZFromXToMinusY()
    {
        double x = 1, y = 0, z = 0;
        // Turning (1, 0, 0) by pi/2 about +Z must land on (0, -1, 0), which is clockwise seen from
        // +Z and opposite to the right-hand rule.
        addIn.Rotate(0, 0, 1, Math.PI / 2, ref x, ref y, ref z);
        Assert.Equal(0, x, 12);
        Assert.Equal(-1, y, 12);
        Assert.Equal(0, z, 12);
        x = 1; y = 2; z = 3;
        // About the unit axis (1, 1, 1)/sqrt(3), any angle must keep the length sqrt(1 + 4 + 9) =
        // sqrt(14).
        double axis = 1 / Math.Sqrt(3);
        addIn.Rotate(axis, axis, axis, 0.7, ref x, ref y, ref z);
        Assert.Equal(Math.Sqrt(14), addIn.LengthVector(x, y, z), 9);
        Assert.NotEqual(1, x, 3);
    }

    [Fact]
    public void CrossProductLengthAndAngle()
    {
        double a, b, c;
        addIn.CrossProduct(1, 2, 3, 4, 5, 6, out a, out b, out c);
        // (1, 2, 3) x (4, 5, 6) = (2*6 - 3*5, 3*4 - 1*6, 1*5 - 2*4) = (-3, 6, -3), and GetAng
        // returns radians whatever the vectors' lengths.
        Assert.Equal(new[] { -3.0, 6.0, -3.0 }, new[] { a, b, c });
        Assert.Equal(13, addIn.LengthVector(3, 4, 12));
        Assert.Equal(Math.PI / 2, addIn.GetAng(1, 0, 0, 0, 2, 0), 12);
        Assert.Equal(Math.PI / 4, addIn.GetAng(1, 0, 0, 1, 1, 0), 12);
    }

    [Fact]
    public void RotateViewKeepsTheEyeDistanceAndUpPerpendicularToTheView()
    {
        double vx = 0, vy = 0, vz = 10, ux = 0, uy = 1, uz = 0, ex = 1, ey = 2, ez = 10;
        addIn.RotateView(ref vx, ref vy, ref vz, ref ux, ref uy, ref uz, 1000, 2000, 3000, ref ex, ref ey, ref ez);
        Assert.Equal(Math.Sqrt(105), addIn.LengthVector(ex, ey, ez), 9);
        Assert.Equal(10, addIn.LengthVector(vx, vy, vz), 9);
        Assert.Equal(0, vx * ux + vy * uy + vz * uz, 9);
        Assert.NotEqual(10, vz, 6);
    }

    [Fact]
    public void ZoomViewMultipliesByOnePlusTheReadingTimesTheZoomFactor()
    {
        double scale = 2;
        addIn.ZoomView(ref scale, 1000);
        // 2 * (1 + 1000k) = 2.01 gives k = 0.000005, and a reading of -1000 then multiplies by
        // 0.995.
        Assert.Equal(2.01, scale, 12);
        addIn.ZoomView(ref scale, -1000);
        Assert.Equal(2.01 * 0.995, scale, 12);
    }
}
