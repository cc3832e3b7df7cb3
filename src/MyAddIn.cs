/*
 * A Solid Edge add-in that drives the active view's camera from axis readings fetched through
 * MemoryDllWrapper. OnConnection subscribes to window activation, and each activation calls
 * StartLexip, which creates a 10 ms WinForms timer only while the static lexipLance flag is false.
 * On every tick, MouseTreatment checks that an "lcp" process exists and that the library is
 * loaded. It then reads one translation and three rotation values, turns the camera about the
 * point cx, cy, cz and scales the zoom. OnDisconnection stops the timer through EndLexip. State
 * kept between ticks lives in static fields, including m_PreviousMouse, which brackets each
 * movement with camera dynamics.
 */
using SolidEdgeCommunity.AddIn;
using SolidEdgeFramework;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using SolidEdgeSDK;

namespace SolidEdgeAddIn
{
    /// <summary>
    /// COM-visible so Solid Edge can create it; the Guid is the class identity used at
    /// registration.
    /// </summary>
    [ComVisible(true)]
    [Guid("BF1C1BB8-75EE-444A-8DCE-0F1521D0764B")]
    [ProgId("SolidEdgeCommunity.AddInDemo.MyAddIn")]
    public class MyAddIn : SolidEdgeCommunity.AddIn.SolidEdgeAddIn
    {
        // ************************************************************
        // On doit rendre accessible tout ce qui concerne l'initialisation de Solid Edge
        // Initialisation de Solid Edge
        // controller component
        private SolidEdgeFramework.Application app;

        // addin component
        private SolidEdgeFramework.AddIn addin;

        // pour éviter que l'AddIn ne soit appelé plusieurs fois
        private static bool lexipLance = false;

        /// <summary>
        /// Keeps the application for the camera calls in MouseTreatment and hooks
        /// AfterWindowActivate, the only path here that starts the timer.
        /// </summary>
        public override void OnConnection(SolidEdgeFramework.Application application, SolidEdgeFramework.SeConnectMode ConnectMode, SolidEdgeFramework.AddIn AddInInstance)
        {
            app = application;
            addin = AddInInstance;
            ((ISEApplicationEvents_Event)app.ApplicationEvents).AfterWindowActivate += new ISEApplicationEvents_AfterWindowActivateEventHandler(ApplicationEvents_AfterWindowActivate);
        }

        public override void OnConnectToEnvironment(SolidEdgeFramework.Environment environment, bool firstTime)
        {
        }

        // ************************************************************
        public void StartLexip()
        {
            // ************************
            if (lexipLance == false)
            {
                // This runs on every window activation, so the flag check keeps a second timer
                // from being created while one is running.
                Initialize();
            }
        }

        public void EndLexip()
        {
            // Terminate uses timerMouse directly, so it must only run after Initialize has created
            // the timer.
            if (lexipLance)
            {
                Terminate();
            }
        }

        // ************************************************************

        // Référence timer
        private static Timer timerMouse;

        // Initialisation de cette classe
        public void Initialize()
        {
            // création et paramétrage timer
            timerMouse = new Timer();
            // A WinForms timer raises Tick on the UI thread, where MouseTreatment makes its COM
            // calls into Solid Edge.
            timerMouse.Tick += new EventHandler(MouseTreatment);
            // Movement per tick is fixed by the sensitivities, so view speed follows the real tick
            // rate rather than elapsed time.
            timerMouse.Interval = 10;

            // Active le timer
            timerMouse.Enabled = true;

            // Variable qui indique que l'AddIn a déjà été lancé
            lexipLance = true;
        }

        //Pour arrêter le timer
        public void Terminate()
        {
            // Désactive le timer
            timerMouse.Enabled = false;

            // Variable qui indique que l'AddIn a déjà été lancé
            lexipLance = false;
        }

        /// <summary>
        /// Each flag limits its error box to one showing while the condition lasts. The flag resets
        /// once the condition clears, so the box appears again if the condition returns.
        /// </summary>
        bool messageBoxLcpNotWorkingOpen = false;
        bool messageBoxLibraryNotFindingOpen = false;
        /// <summary>
        /// Exceptions from the camera section are caught below. Exceptions from the process check
        /// and MemoryDllWrapper.Initialize are not caught here.
        /// </summary>
        public void MouseTreatment(object sender, EventArgs e)
        {
            //First check that Lexip software is initialized
            Process[] lcpProcesses = Process.GetProcessesByName("lcp");
            // Only the count is used, so handles are released at once; the array's Length stays
            // valid after disposal.
            foreach (Process process in lcpProcesses)
            {
                process.Dispose();
            }
            if (lcpProcesses.Length == 0)
            {
                if (!messageBoxLcpNotWorkingOpen)
                {
                    // The flag is set before the modal Show because the timer keeps ticking while
                    // the box is open, and otherwise each tick would open another box.
                    messageBoxLcpNotWorkingOpen = true;
                    MessageBox.Show("Error : The Lexip software is not launched.");
                }
                return;
            }
            else
            {
                messageBoxLcpNotWorkingOpen = false;
            }

            //Then check that Lexip.SharedMemory.dll is in the "managed shared memory"
            //Else Lexip not communicate with SE
            if (!MemoryDllWrapper.Initialize())
            {
                // Initialize runs on every tick but searches only until a handle is held. After
                // that it makes one get_Tx call and returns true.
                if (!messageBoxLibraryNotFindingOpen)
                {
                    messageBoxLibraryNotFindingOpen = true;
                    MessageBox.Show("Error : Can't access Lexip.SharedMemory.dll");
                }
                return;
            }
            else
            {
                messageBoxLibraryNotFindingOpen = false;
            }

            try
            {
                // When the library reports false, the tick does nothing and m_PreviousMouse keeps
                // its value.
                if (MemoryDllWrapper.CheckForeground())
                {
                    // The as-cast gives null when the active window is not a
                    // SolidEdgeFramework.Window, and the camera section is then skipped.
                    SolidEdgeFramework.Window Wnd = (app.ActiveWindow as SolidEdgeFramework.Window);

                    // Mouse input
                    mtx = MemoryDllWrapper.GetTx();
                    // Of the translation axes only Tx is read, and it alone drives zoom.
                    mrx = MemoryDllWrapper.GetRx();
                    mry = MemoryDllWrapper.GetRy();
                    mrz = MemoryDllWrapper.GetRz();

                    // Any non-zero axis counts as movement. For example, rx 0, ry 0, rz 5 and tx 0
                    // give rotate true and translate false.
                    bool rotate = mrx != 0 || mry != 0 || mrz != 0;
                    bool translate = mtx != 0;
                    bool activeMouse = rotate || translate;

                    if (Wnd != null)
                    {
                        //Start or quit camera dynamic which make faster rotation with dynamic document
                        if (!m_PreviousMouse && activeMouse == true)
                        {
                            // Dynamics begin on the first tick with input and end on the first
                            // idle tick, followed by Update to redraw the settled view.
                            Wnd.View.BeginCameraDynamics();
                        }
                        else if (m_PreviousMouse && activeMouse == false)
                        {
                            Wnd.View.EndCameraDynamics();
                            Wnd.View.Update();
                        }
                        // Remembered across ticks so Begin and End run once per movement rather
                        // than on every tick.
                        m_PreviousMouse = activeMouse;

                        //read camera
                        double SAx, SAy, SAz;
                        double vue_x, vue_y, vue_z;
                        double ux, uy, uz;
                        double scale;
                        double SA_par_rapport_au_centre_x = 0.0;
                        double SA_par_rapport_au_centre_y = 0.0;
                        double SA_par_rapport_au_centre_z = 0.0;
                        bool vertical;

                        // Outputs in order: eye point, target point, up vector, perspective flag
                        // and scale.
                        Wnd.View.GetCamera(out SAx, out SAy, out SAz, out vue_x, out vue_y, out vue_z, out ux, out uy, out uz, out vertical, out scale);

                        if (activeMouse)
                        {
                            // Replaces the target with the vector from target to eye, so it can be
                            // turned as a direction.
                            vue_x = SAx - vue_x;
                            vue_y = SAy - vue_y;
                            vue_z = SAz - vue_z;

                            // Eye offset from the pivot cx, cy, cz. The pivot is the origin while
                            // those statics keep their default of zero.
                            SA_par_rapport_au_centre_x = SAx - cx;
                            SA_par_rapport_au_centre_y = SAy - cy;
                            SA_par_rapport_au_centre_z = SAz - cz;

                            string SEenv = "LayoutInPart";
                            if (app.ActiveDocumentType != DocumentTypeConstants.igDraftDocument)
                            {
                                // Rotation is skipped for draft documents and in LayoutInPart, but
                                // zoom still applies there. mrz is passed negated and RotateView
                                // negates it again, so the turn about the view axis uses +mrz
                                // times SENSI_ROTA.
                                if (rotate && app.ActiveEnvironment != SEenv)
                                {
                                    //Calcul de la rotation
                                    RotateView(ref vue_x, ref vue_y, ref vue_z, ref ux, ref uy, ref uz, mrx, mry, -mrz, ref SA_par_rapport_au_centre_x, ref SA_par_rapport_au_centre_y, ref SA_par_rapport_au_centre_z);
                                }
                            }
                            //Apply changes
                            SAx = cx + SA_par_rapport_au_centre_x;
                            // Rebuilds the eye as pivot plus offset and the target as eye minus
                            // the view vector, undoing the conversion above. Without a rotation
                            // this reproduces the camera as read.
                            SAy = cy + SA_par_rapport_au_centre_y;
                            SAz = cz + SA_par_rapport_au_centre_z;
                            vue_x = SAx - vue_x;
                            vue_y = SAy - vue_y;
                            vue_z = SAz - vue_z;

                            // A negative Tx reading gives a factor below 1, and a positive one a
                            // factor above 1.
                            if (translate)
                            {
                                //Calcul du zoom
                                ZoomView(ref scale, mtx);
                            }
                            //Apply change
                            Wnd.View.SetCamera(SAx, SAy, SAz, vue_x, vue_y, vue_z, ux, uy, uz, vertical, scale);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go only to trace listeners, so a failed tick is silent and the next tick
                // tries again.
                Trace.WriteLine(ex);
            }
        }

        // ************************************************************

        public void ApplicationEvents_AfterWindowActivate(object theWindow)
        {
            // Once the timer is running, StartLexip ignores further activations.
            StartLexip();
        }

        // ************************************************************

        //Mouse events
        static double mrx, mry, mrz;
        /// <summary>
        /// Static, so the values persist between ticks and are shared by all instances.
        /// </summary>
        static double mtx;
        static double cx, cy, cz;
        static bool m_PreviousMouse;

        /// <summary>
        /// Angle in radians from the dot product over the product of lengths; a zero-length input
        /// divides by zero and yields NaN.
        /// </summary>
        public double GetAng(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            return (Math.Acos((x1 * x2 + y1 * y2 + z1 * z2) / (LengthVector(x1, y1, z1) * LengthVector(x2, y2, z2))));
        }

        public double LengthVector(double x, double y, double z)
        {
            return (Math.Sqrt(x * x + y * y + z * z));
        }

        /// <summary>
        /// Turns the point (x, y, z) in place about the axis (vx, vy, vz) through the origin, which
        /// should be unit length. The sine terms have the signs of the transposed Rodrigues matrix.
        /// For example, axis (0,0,1) with ang π/2 moves (1,0,0) to (0,-1,0).
        /// </summary>
        public void Rotate(double vx, double vy, double vz, double ang, ref double x, ref double y, ref double z)
        {
            var x2 = x * (
                Math.Cos(ang) + (1.0 - Math.Cos(ang)) * vx * vx
                )
                + y * (
                (1.0 - Math.Cos(ang)) * vy * vx
               + Math.Sin(ang) * vz
                )
                + z * (
                (1.0 - Math.Cos(ang)) * vz * vx
               - Math.Sin(ang) * vy
                );

            var y2 = x * (
                (1.0 - Math.Cos(ang)) * vx * vy
               - Math.Sin(ang) * vz
                )
                + y * (
                Math.Cos(ang) + (1.0 - Math.Cos(ang)) * vy * vy
                )
                + z * (
                (1.0 - Math.Cos(ang)) * vz * vy
               + Math.Sin(ang) * vx
                );

            var z2 = x * (
                (1.0 - Math.Cos(ang)) * vx * vz
                + Math.Sin(ang) * vy
                )
                + y * (
                (1.0 - Math.Cos(ang)) * vy * vz
               - Math.Sin(ang) * vx
                )
                + z * (
                Math.Cos(ang) + (1.0 - Math.Cos(ang)) * vz * vz
                );

            // Results wait in temporaries until all three are computed, because each formula reads
            // the original x, y and z.
            x = x2;
            y = y2;
            z = z2;
        }

        /// <summary>
        /// Example: (1,0,0) crossed with (0,1,0) gives (0,0,1).
        /// </summary>
        public void CrossProduct(double a1, double b1, double c1, double a2, double b2, double c2, out double a3, out double b3, out double c3)
        {
            /*
             a1 b1 c1
             a2 b2 c2
             -> b1c2 - b2c1;
             -> c1a2 - a1c2;
             -> a1b2 - a2b1;
             */
            a3 = b1 * c2 - b2 * c1;
            b3 = c1 * a2 - a1 * c2;
            c3 = a1 * b2 - a2 * b1;
        }

        /// <summary>
        /// Applies three turns in order, each by a reading times SENSI_ROTA. First mrz turns about
        /// the view vector, then mry about the side axis, then mrx about the up vector. Later turns
        /// use axes moved by earlier ones, so the order changes the result.
        /// </summary>
        public void RotateView(ref double vte_x, ref double vte_y, ref double vte_z, ref double ux, ref double uy, ref double uz, double mrx, double mry, double mrz, ref double vce_x, ref double vce_y, ref double vce_z)
        {
            double nrx, nry, nrz;
            // Side axis perpendicular to the view and up vectors, normalized. If they are
            // parallel, its length is zero and the division gives NaN.
            CrossProduct(vte_x, vte_y, vte_z, ux, uy, uz, out nrx, out nry, out nrz);
            double lenz = LengthVector(nrx, nry, nrz);
            nrx = nrx / lenz;
            nry = nry / lenz;
            nrz = nrz / lenz;
            // The view and side axes are fixed before any turn. The up vector used as the last
            // axis has already been turned twice.
            double lenv = LengthVector(vte_x, vte_y, vte_z);
            double vx = vte_x / lenv;
            double vy = vte_y / lenv;
            double vz = vte_z / lenv;
            // Example: mrz 1000 gives -1000 × 0.000007 = -0.007 rad, about 0.4 degrees per tick.
            Rotate(vx, vy, vz, -mrz * Constants.SENSI_ROTA, ref ux, ref uy, ref uz);
            Rotate(vx, vy, vz, -mrz * Constants.SENSI_ROTA, ref vce_x, ref vce_y, ref vce_z);
            Rotate(nrx, nry, nrz, mry * Constants.SENSI_ROTA, ref vte_x, ref vte_y, ref vte_z);
            Rotate(nrx, nry, nrz, mry * Constants.SENSI_ROTA, ref ux, ref uy, ref uz);
            Rotate(nrx, nry, nrz, mry * Constants.SENSI_ROTA, ref vce_x, ref vce_y, ref vce_z);
            Rotate(ux, uy, uz, mrx * Constants.SENSI_ROTA, ref vte_x, ref vte_y, ref vte_z);
            Rotate(ux, uy, uz, mrx * Constants.SENSI_ROTA, ref vce_x, ref vce_y, ref vce_z);
        }

        /// <summary>
        /// Example: mtx 1000 gives a factor 1 + 0.005 = 1.005 per tick; a reading below -200000
        /// would flip the sign, beyond the range of a short.
        /// </summary>
        public void ZoomView(ref double scale, double mtx)
        {
            //Zoom avant/arrière
            scale = scale * (1 + mtx * Constants.SENSI_ZOOM);
        }

        /// <summary>
        /// Runs during COM registration of the assembly. loadAtStartup makes Solid Edge load the
        /// add-in at start, in the application and document environment categories.
        /// </summary>
        [ComRegisterFunction]
        public static void OnRegister(Type t)
        {
            const string progId = "SolidEdge.Community.AddInDemo.MyAddIn";
            const string description = "Solid Edge Addin in .NET 4.0.";
            const bool loadAtStartup = true;
            Guid[] categories = new Guid[]
            {
                EnvironmentCategories.Application,
                EnvironmentCategories.AllDocumentEnvrionments
            };

            // A registration error is shown in a message box instead of propagating.
            try
            {
                // Register
                SolidEdgeCommunity.AddIn.SolidEdgeAddIn.Register(t, progId, description,
                    loadAtStartup, categories);
            }
            catch (Exception ex)
            {
                // Log
                MessageBox.Show(ex.StackTrace, ex.Message);
            }
        }

        [ComUnregisterFunction]
        public static void OnUnregister(Type t)
        {
            // Removes the registration that OnRegister wrote for this type.
            SolidEdgeCommunity.AddIn.SolidEdgeAddIn.Unregister(t);
        }

        /// <summary>
        /// This method is called when Solid Edge is ready for 
        /// the add-in to disconnect.  Use this function to perform
        /// any cleanup related to the add-in.
        /// </summary>
        /// <param name="DisconnectMode"></param>
        public override void OnDisconnection(SolidEdgeFramework.SeDisconnectMode DisconnectMode)
        {
            // Stops the timer only if one was started. Resetting the static flag lets a later
            // activation start it again.
            EndLexip();
        }
    }
}
