using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using MyDirectXAppDevice.Properties;
using ClothClass;
using SmokeClass;
using CameraClass;
using InputClass;

namespace MyDirectXAppDevice
{
    public class MainForm : System.Windows.Forms.Form
    {
        //Global Variables
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem mouseCameraToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;

        //Number of cloth class vertices
        public const int NumOfVertex = 50;

        //Device for direct3d
        public Microsoft.DirectX.Direct3D.Device device = null;

        //Used to display text 2D, Used to display FPS
        private Microsoft.DirectX.Direct3D.Font fontFPS = null;

        //Our Camera holder
        private Camera myCam = new Camera(0,0,0);
        //Our Input holder
        private Input input;

        //Our globaly used texure maps
        public Microsoft.DirectX.Direct3D.Texture[] Tex = new Microsoft.DirectX.Direct3D.Texture[3];

        //Used to find our animation progress
        private float angle = 0.0f;

        //Flag to see if camera can be controlled
        private bool IsCameraControlEnabled = true;
        private bool IsMouseCameraControlIsOn = false;

        public ClothClass.Cloth cloth1 = null;
        public SmokeClass.Smoke2D smoke1 = null;

        // Counters for use to count FPS.
        int ticks = System.Environment.TickCount;
        string framemsg = "";
        int framecount = 0;
        double elpased = 0;

        //Our mesh objects that we will create
        public Microsoft.DirectX.Direct3D.Mesh coneMesh = null; //Hat
        public Microsoft.DirectX.Direct3D.Mesh sphereMesh = null;//Balls

        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem exitToolStripMenuItem;

        public MainForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Style Settings
            this.SetStyle(ControlStyles.Opaque |
                ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mouseCameraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.AutoSize = false;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.optionsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(436, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.MenuActivate += new System.EventHandler(this.menuStrip1_Activate);
            this.menuStrip1.MenuDeactivate += new System.EventHandler(this.menuStrip1_DeActivate);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(41, 20);
            this.toolStripMenuItem1.Text = "Main";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mouseCameraToolStripMenuItem,
            this.settingsToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
            this.optionsToolStripMenuItem.Text = "Options";
            // 
            // mouseCameraToolStripMenuItem
            // 
            this.mouseCameraToolStripMenuItem.Name = "mouseCameraToolStripMenuItem";
            this.mouseCameraToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.mouseCameraToolStripMenuItem.Text = "MouseCamera";
            this.mouseCameraToolStripMenuItem.Click += new System.EventHandler(this.mouseCameraToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.settingsToolStripMenuItem.Text = "Settings...";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(436, 410);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(444, 444);
            this.Name = "MainForm";
            this.Text = "MyDirectXApp";
            this.LostFocus += new System.EventHandler(this.MainForm_LostFocus);
            this.GotFocus += new System.EventHandler(this.MainForm_GotFocus);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        
        //
        // Functions
        //
        
        public void InitializeGraphics()
        {
            // Create and Get the rendering device
            PresentParameters pp = new PresentParameters();
            pp.Windowed = true;
            pp.SwapEffect = SwapEffect.Discard;
            pp.EnableAutoDepthStencil = true;
            pp.AutoDepthStencilFormat = DepthFormat.D16;
            // The device binds to this form's handle, so the form must already exist; Main calls
            // Show before InitializeGraphics for that reason.
            device = new Device(0, DeviceType.Hardware, this, CreateFlags.HardwareVertexProcessing, pp);

            //Create our cloth object with its device with NoNodes nodes
            cloth1 = new Cloth(NumOfVertex, device);
            smoke1 = new Smoke2D(NumOfVertex, device);
            // Cancelling DeviceResizing keeps the device from being reset when the window is
            // resized; the projection is rebuilt every frame in OnPaint instead, so the aspect
            // ratio still follows the window.
            device.DeviceResizing += new CancelEventHandler(CancelResize);

            // Create a Font
            System.Drawing.Font f = new System.Drawing.Font(FontFamily.GenericSerif, 32);
            fontFPS = new Microsoft.DirectX.Direct3D.Font(device, f);
            f.Dispose();

            //get our view coordinates from our camera class
            myCam.SetView(device);

            // The camera is replaced after SetView, so the view set just above comes from the old
            // camera at the origin; OnPaint sets the view again from this camera every frame.
            myCam = new Camera(0.0f, 0.0f, 10.0f);
            device.RenderState.CullMode = Cull.None;
            device.RenderState.Lighting = false;
            // Aspect is width over height as floats, e.g. 436/444 gives about 0.98; integer
            // division would truncate it to 0.
            device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4,
                (float)this.Width / this.Height, 1.0f, 100.0f);
            // Input is created only after the device exists, and OnPaint calls it every frame, so
            // painting before this point would fail on a null reference.
            input = new Input(this);


            Material mtrl = new Material();
            {
                mtrl.Specular = Color.White;
                mtrl.Ambient = Color.White;
                mtrl.Diffuse = Color.White;
            };
            device.Material = mtrl;

            coneMesh = Mesh.Cylinder(device, 0.0f, 0.25f, 0.5f, 8, 8);
            sphereMesh = Mesh.Sphere(device, 0.3F, 15, 15);
        }

        private void CancelResize(Object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        //Texture handler
        public void AttachTextureFromFileName(ref Microsoft.DirectX.Direct3D.Texture tex,string FileName)
        {
            Bitmap loadBM = new Bitmap(FileName);
            tex = new Texture(device, loadBM, Usage.None, Pool.Managed);
            loadBM.Dispose();
        }

        // Calculate Lights
        private void CalcLights()
        {
            // The light type switches every 10 units of angle; since angle grows by 0.01 per
            // frame, that is about 1000 frames as Point, then 1000 as Spot.
            if (((int)angle % 20) < 10)
                device.Lights[0].Type = LightType.Point;
            else
                device.Lights[0].Type = LightType.Spot;


            // Hardware without positional light support cannot use a point light, so it falls back
            // to a spot light.
            if (!device.DeviceCaps.VertexProcessingCaps.SupportsPositionalLights && device.Lights[0].Type == LightType.Point)
            {
                device.Lights[0].Type = LightType.Spot;
            }
            float lx = (float)(Math.Sin(angle * 1.8f));
            float ly = (float)(Math.Sin(angle * 2.246f));
            float lz = (float)(Math.Sin(angle * 2.64f));

            // Each sine in -1..1 maps to 0..255, e.g. lx = 0 gives 127 and lx = 1 gives 255; the
            // three different frequencies keep the colour from repeating quickly.
            Int32 red = (Int32)((0.5f + 0.5f * lx) * 255);
            Int32 green = (Int32)((0.5f + 0.5f * ly) * 255);
            Int32 blue = (Int32)((0.5f + 0.5f * lz) * 255);

            device.Lights[0].Diffuse = Color.FromArgb(red, green, blue);
            device.Lights[0].Range = 100.0f;

            switch (device.Lights[0].Type)
            {
                case LightType.Point:
                    device.Lights[0].Position = new Vector3(lx * 2 + 2, ly * 3, lz * 1 + 3);
                    device.Lights[0].Attenuation1 = 0.4f;
                    break;
                case LightType.Directional:
                    break;
                case LightType.Spot:
                    device.Lights[0].Position = new Vector3(lx * 2 + 2, ly * 3, lz * 1 + 3);
                    device.Lights[0].Direction = new Vector3(lx, ly, lz - 10.0f);
                    device.Lights[0].OuterConeAngle = 1.57f;
                    device.Lights[0].InnerConeAngle = 0.785f;
                    device.Lights[0].Falloff = 1.0f;
                    device.Lights[0].Attenuation0 = 0.1f;
                    device.Lights[0].Attenuation1 = 0.1f;
                    device.Lights[0].Attenuation2 = 0.1f;
                    break;
            }

            // Light changes take effect on the device only after Update.
            device.Lights[0].Update();


            // The world transform is moved to the light's position or orientation; OnPaint
            // replaces it before drawing the smoke.
            Matrix lightMatrix;
            if (device.Lights[0].Type == LightType.Point)
            {
                lightMatrix = Matrix.Translation(device.Lights[0].Position.X,
                    device.Lights[0].Position.Y, device.Lights[0].Position.Z);
                device.SetTransform(TransformType.World, lightMatrix);
            }
            else if (device.Lights[0].Type == LightType.Spot)
            {
                Vector3 v1 = device.Lights[0].Position;
                Vector3 v2 = new Vector3(
                    device.Lights[0].Position.X + device.Lights[0].Direction.X,
                    device.Lights[0].Position.Y + device.Lights[0].Direction.Y,
                    device.Lights[0].Position.Z + device.Lights[0].Direction.Z);
                Vector3 v3 = new Vector3(0.0f, 1.0f, 0.0f);
                Matrix mat = Matrix.LookAtLH(v1, v2, v3);
                // LookAtLH builds a view matrix, so its inverse places an object at the light,
                // facing along its direction.
                lightMatrix = Matrix.Invert(mat);
                device.SetTransform(TransformType.World, lightMatrix);

            }



        }

        /// <summary>
        /// Each paint draws one frame, and Main invalidates the form again after each pass of the
        /// message loop, so with Opaque and AllPaintingInWmPaint set, rendering runs continuously
        /// without the background being erased in between.
        /// </summary>
        protected override void OnPaint( System.Windows.Forms.PaintEventArgs e )
        {
            // Clear the backbuffer
            device.Clear(ClearFlags.ZBuffer | ClearFlags.Target, Color.Black, 1.0f, 0);

            //check to see if camera controles are enabled
            if (IsCameraControlEnabled)
            {
                // Input is read only while the form has focus and the menu is not open, so menu
                // navigation does not move the camera.
                input.HandleInput(myCam, IsMouseCameraControlIsOn);
            }


            //Changed because of form resize window wouldn't update correctly
            device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4,
            (float)this.Width / this.Height, 1.0f, 100.0f);

            device.RenderState.Ambient = Color.DarkBlue;

            //Change the world to the identity
            device.Transform.World = Matrix.Identity;

            //And set the new view using our camera class
            myCam.SetView(device);

            // turn the 2nd light on
            device.Lights[1].Enabled = true;
            device.Lights[1].Ambient = Color.White;

            // angle drives both the light animation and its type switch, and it advances per
            // frame, so the animation speed depends on the frame rate.
            angle += .01f;
           
            //Set a pointsize to see our verteces better
            device.RenderState.PointSize = 5;

            // All draw calls, the FPS text among them, must sit between BeginScene and EndScene;
            // Present comes after EndScene.
            device.BeginScene();

            //Color.FromArgb(66, 66, 66) will be the ambient color of our scene
            device.RenderState.Ambient = Color.FromArgb(66, 66, 66);

            //Set our vertex format (remember, we include normal to make it easier
            //to create our mesh) Since we do lighting, texture coordinates don't matter
            //adding texture coordinates to the format costs nothing)
            device.VertexFormat = CustomVertex.PositionNormalTextured.Format;

            //Set our texture to null purpose, since this scene has no texture stage
            device.SetTexture(0, (BaseTexture)null);

            //Calculate our lights
            CalcLights();

            //Remember we have 2 lights on the scene? we want to draw without light
            //number 1 for now, so we disable it and leave light number 1 as it is
            device.Lights[1].Enabled = false;
            device.Lights[0].Enabled = true;

            // We make it so our smoke is drawn on top of the light thingys.
            device.Transform.World = Matrix.Translation(-7.0f, -7.0f, -7.0f);

            smoke1.UpdateFrame();

            //Draw everything
            smoke1.DrawSmoke(null);

            //location basis for FPS count
            System.Drawing.Point offset = new System.Drawing.Point(30, 0);
            // Frames are counted over windows of just over a second, so framemsg is roughly frames
            // per second and changes only once per window.
            elpased = System.Environment.TickCount - ticks;
            framecount++;
            if (elpased > 1000)
            {
                framemsg = framecount.ToString();
                framecount = 0;
                ticks = System.Environment.TickCount;
            }
            // Display the frame rate.
            fontFPS.DrawText(null, framemsg, offset, Color.Yellow);
            device.EndScene();
            this.Text = framemsg;
            device.Present();
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Create a new instance of this class and make sure
            // that Dispose() will get called
            MainForm frm = new MainForm();
            try
            {
                frm.Show();
                frm.InitializeGraphics();

                // While the form is still valid, render and process messages
                while (frm.Created)
                {
                    // DoEvents pumps messages, which lets the Paint/Invalidate cycle render frames
                    // until the form is closed. Invalidating here rather than in OnPaint lets the
                    // menus and dialogs paint between frames.
                    System.Windows.Forms.Application.DoEvents();
                    frm.Invalidate();
                }

                frm.Dispose();
            }
            catch (Exception ex)
            {
                frm.Dispose();
                MessageBox.Show(ex.ToString());
            }
        }

        private void resetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            settings.SettingsForm settingsForm = new settings.SettingsForm(smoke1);
            settingsForm.Owner = this;
            settingsForm.Show();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }

        // in case the main menu is activated, lets not process any input for the camera
        private void menuStrip1_Activate(object sender, EventArgs e)
        {
            IsCameraControlEnabled = false;
            IsMouseCameraControlIsOn = false;
        }

        private void menuStrip1_DeActivate(object sender, EventArgs e)
        {

            IsCameraControlEnabled = true;
            // When the menu closes, mouse control goes back to the state of its check mark, since
            // opening the menu always turned it off.
            IsMouseCameraControlIsOn = mouseCameraToolStripMenuItem.Checked;
        }

        private void mouseCameraToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // enable or disable mouse camera control..

            IsMouseCameraControlIsOn = !IsMouseCameraControlIsOn;
            // The check mark records the user's choice so the menu handlers can restore it.
            mouseCameraToolStripMenuItem.Checked = IsMouseCameraControlIsOn;
        }

        

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            settings.SettingsForm settingsForm = new settings.SettingsForm(smoke1);
            settingsForm.Owner = this;
            // This is modal, so the smoke and the render loop are not changed from a modeless
            // window while they are in use.
            settingsForm.ShowDialog();
            settingsForm.Dispose();
        }

        private void MainForm_GotFocus(object sender, EventArgs e)
        {
            IsCameraControlEnabled = true;
        }

        private void MainForm_LostFocus(object sender, EventArgs e)
        {
            IsCameraControlEnabled = false;
        }


    }
}
