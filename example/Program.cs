/*
 * Stands in for the host. The first argument picks registration, unregistration, or a session for
 * the named DocumentTypeConstants value, and the second argument is the environment. A session
 * builds the application and connects the add-in, connection before environment. It raises window
 * activation once the form is shown inside the message loop, and disconnects after Application.Run
 * returns.
 */
using System;
using SolidEdgeAddIn;
using SolidEdgeFramework;

namespace Example
{
    /// <summary>
    /// Does the host's part for the add-in: registration as regasm would, or a session with one active
    /// document window that connects the add-in and activates that window once the main window shows.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "igPartDocument";
            if (command == "register")
            {
                MyAddIn.OnRegister(typeof(MyAddIn));
            }
            else if (command == "unregister")
            {
                MyAddIn.OnUnregister(typeof(MyAddIn));
            }
            else
            {
                // Any other command makes Enum.Parse throw, and a missing second argument gives an
                // empty environment.
                var app = CreateHost((DocumentTypeConstants)Enum.Parse(typeof(DocumentTypeConstants), command), args.Length > 1 ? args[1] : "");
                MyAddIn addIn = Connect(app);
                var mainWindow = new System.Windows.Forms.Form { Text = "Example host" };
                mainWindow.Shown += (sender, e) => app.RaiseAfterWindowActivate(app.ActiveWindow);
                System.Windows.Forms.Application.Run(mainWindow);
                addIn.OnDisconnection(SeDisconnectMode.seDisconnectAtShutdown);
            }
        }

        public static SolidEdgeFramework.Application CreateHost(DocumentTypeConstants documentType, string environment)
        {
            var view = new View();
            // The eye at (1, 2, 10) looks down -Z at (1, 2, 0) with up along +Y and scale 1, so it
            // sits sqrt(105) from the origin.
            view.SetCamera(1, 2, 10, 1, 2, 0, 0, 1, 0, false, 1);
            return new SolidEdgeFramework.Application { ActiveWindow = new Window { View = view }, ActiveDocumentType = documentType, ActiveEnvironment = environment };
        }

        public static MyAddIn Connect(SolidEdgeFramework.Application app)
        {
            var addIn = new MyAddIn();
            addIn.OnConnection(app, SeConnectMode.seConnectAtStartup, new AddIn());
            addIn.OnConnectToEnvironment(new SolidEdgeFramework.Environment(), true);
            return addIn;
        }
    }
}
