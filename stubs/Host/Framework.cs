// Stand-in for the CAD host's interop types: only what the add-in and its example host call.
// The host is not rebuilt; its view holds the camera last set and prints one line per call.
using System;
using System.Linq;

namespace SolidEdgeFramework
{
    public delegate void ISEApplicationEvents_AfterWindowActivateEventHandler(object theWindow);

    public interface ISEApplicationEvents_Event
    {
        event ISEApplicationEvents_AfterWindowActivateEventHandler AfterWindowActivate;
    }

    public enum DocumentTypeConstants { igPartDocument, igDraftDocument }

    public enum SeConnectMode { seConnectAtStartup }

    public enum SeDisconnectMode { seDisconnectAtShutdown }

    public class AddIn { }

    public class Environment { }

    public class Application : ISEApplicationEvents_Event
    {
        public object ActiveWindow { get; set; }
        public DocumentTypeConstants ActiveDocumentType { get; set; }
        public string ActiveEnvironment { get; set; }
        public object ApplicationEvents => this;

        public event ISEApplicationEvents_AfterWindowActivateEventHandler AfterWindowActivate;

        /// <summary>
        /// The host raises AfterWindowActivate itself when a window is activated, but this stub
        /// raises it only when this method is called, with whatever window is passed.
        /// </summary>
        public void RaiseAfterWindowActivate(object window) => AfterWindowActivate?.Invoke(window);
    }

    public class Window
    {
        public View View { get; set; }
    }

    public class View
    {
        public double[] Eye = new double[3], Target = new double[3], Up = new double[3];
        public bool Vertical;
        public double Scale;
        public bool Dynamics;
        public int Updates;

        public void BeginCameraDynamics()
        {
            Dynamics = true;
            Print("BeginCameraDynamics");
        }

        public void EndCameraDynamics()
        {
            Dynamics = false;
            Print("EndCameraDynamics");
        }

        public void Update()
        {
            Updates++;
            Print("Update");
        }

        public void GetCamera(out double eyeX, out double eyeY, out double eyeZ, out double targetX, out double targetY, out double targetZ,
            out double upX, out double upY, out double upZ, out bool vertical, out double scale)
        {
            eyeX = Eye[0]; eyeY = Eye[1]; eyeZ = Eye[2];
            targetX = Target[0]; targetY = Target[1]; targetZ = Target[2];
            upX = Up[0]; upY = Up[1]; upZ = Up[2];
            vertical = Vertical;
            scale = Scale;
            Print("GetCamera");
        }

        public void SetCamera(double eyeX, double eyeY, double eyeZ, double targetX, double targetY, double targetZ,
            double upX, double upY, double upZ, bool vertical, double scale)
        {
            Eye = new[] { eyeX, eyeY, eyeZ };
            Target = new[] { targetX, targetY, targetZ };
            Up = new[] { upX, upY, upZ };
            Vertical = vertical;
            Scale = scale;
            Print("SetCamera");
        }

        /// <summary>
        /// The host's view writes nothing to the console, but this stub prints the call name and
        /// the stored camera after every camera call.
        /// </summary>
        void Print(string call)
        {
            Func<double[], string> text = v => string.Join(" ", v.Select(c => c.ToString("0.#####")));
            Console.WriteLine("{0}: eye {1} target {2} up {3} scale {4}", call, text(Eye), text(Target), text(Up), Scale);
        }
    }
}
