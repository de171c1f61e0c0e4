/*
 * These xUnit tests check MainForm, the settings dialog, Camera and Input through what they leave
 * behind: the vertex data bound to stream 0 after a repaint, the device's first light and world
 * transform, the view matrix, and whether the form still exists. StartedForm and PaintFrame supply
 * a shown form with graphics initialised and read back the frame it just drew. The private angle
 * field and CalcLights method are reached by reflection, so a light phase can be fixed instead of
 * waiting for the animation. Each camera helper builds a fresh Camera(0, 0, 10), so every key or
 * mouse movement is measured from the same starting view.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CameraClass;
using InputClass;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using MyDirectXAppDevice.settings;
using SmokeClass;
using Xunit;
using Device = Microsoft.DirectX.Direct3D.Device;

namespace MyDirectXAppDevice.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Returns a shown form whose device has been created; the caller disposes it or lets the
        /// program close it.
        /// </summary>
        private static MainForm StartedForm()
        {
            MainForm frm = new MainForm();
            frm.Show();
            frm.InitializeGraphics();
            return frm;
        }

        /// <summary>
        /// Refresh paints synchronously, so the buffer read from stream 0 is the one the frame just
        /// drawn used; the cast expects coloured vertices.
        /// </summary>
        private static CustomVertex.PositionNormalColored[] PaintFrame(MainForm frm)
        {
            frm.Refresh();
            return (CustomVertex.PositionNormalColored[])frm.device.GetStreamSource(0).Data;
        }

        [Fact]
        public void MainWindowPaintsFramesOfTheSmokeUnderTheAnimatedLight()
        {
            using (MainForm frm = new MainForm())
            {
                Assert.Equal("MyDirectXApp", frm.Text);
                Assert.Equal(new[] { "Main", "Options" }, frm.MainMenuStrip.Items.Cast<ToolStripItem>().Select(item => item.Text));
                frm.Show();
                frm.InitializeGraphics();

                CustomVertex.PositionNormalColored[] first = PaintFrame(frm);
                // The diffuse colour is taken between the two frames, so the check at the end
                // shows that painting a frame moves the light on.
                Color firstLight = frm.device.Lights[0].Diffuse;
                CustomVertex.PositionNormalColored[] second = PaintFrame(frm);

                // One vertex per grid cell, NumOfVertex along each side.
                Assert.Equal(MainForm.NumOfVertex * MainForm.NumOfVertex, second.Length);
                Assert.NotEqual(first.Select(v => v.Color), second.Select(v => v.Color));
                Assert.True(frm.device.Lights[0].Enabled);
                Assert.NotEqual(firstLight, frm.device.Lights[0].Diffuse);
            }
        }

        [Fact]
        public void MainExitAndTheEscapeKeyCloseTheProgram()
        {
            MainForm frm = StartedForm();
            ((ToolStripMenuItem)frm.MainMenuStrip.Items[0]).DropDownItems[0].PerformClick();
            // Pumping the message queue lets the close finish before Created is checked.
            Application.DoEvents();
            Assert.False(frm.Created);

            frm = StartedForm();
            // The Escape key goes through a separate Camera, yet the form is still expected to
            // close.
            Input.InputKey(new Camera(0, 0, 10), Key.Escape);
            Application.DoEvents();
            Assert.False(frm.Created);
        }

        private static void CalcLightsAt(MainForm frm, float angle)
        {
            // The private field is set first because CalcLights reads the light phase from it.
            typeof(MainForm).GetField("angle", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(frm, angle);
            typeof(MainForm).GetMethod("CalcLights", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, null);
        }

        [Fact]
        public void LightTurnsFromPointToSpotEveryTenUnitsAndTheWorldIsPlacedAtIt()
        {
            using (MainForm frm = StartedForm())
            {
                Light light = frm.device.Lights[0];
                // Expected phases: 1 gives a point light, 15 gives a spot and 25 a point again,
                // which is a switch every ten units.
                CalcLightsAt(frm, 1.0f);
                Assert.Equal(LightType.Point, light.Type);
                // For a point light, the world matrix is a plain translation to the light's
                // position.
                Assert.Equal(Matrix.Translation(light.Position), frm.device.Transform.World);
                Color pointColor = light.Diffuse;

                CalcLightsAt(frm, 15.0f);
                Assert.Equal(LightType.Spot, light.Type);
                Assert.True(light.InnerConeAngle <= light.OuterConeAngle);
                // The spot aims from its position towards position + direction.
                Vector3 target = new Vector3(light.Position.X + light.Direction.X, light.Position.Y + light.Direction.Y, light.Position.Z + light.Direction.Z);
                // The world matrix is the inverse of a look-at view from the light, which places
                // and turns geometry along the spot's direction.
                Assert.Equal(Matrix.Invert(Matrix.LookAtLH(light.Position, target, new Vector3(0, 1, 0))), frm.device.Transform.World);
                Assert.NotEqual(pointColor, light.Diffuse);

                CalcLightsAt(frm, 25.0f);
                Assert.Equal(LightType.Point, light.Type);
            }
        }

        [Fact]
        public void TextureIsMadeFromAnImageFileAndAMissingFileRaisesTheBitmapError()
        {
            // An 8×4 PNG is written to a temporary file so that the texture size can be checked
            // exactly.
            string file = Path.GetTempFileName();
            using (Bitmap image = new Bitmap(8, 4))
                image.Save(file, ImageFormat.Png);
            using (MainForm frm = StartedForm())
            {
                frm.AttachTextureFromFileName(ref frm.Tex[0], file);
                Assert.Equal(new Size(8, 4), frm.Tex[0].Size);

                string missing = file + ".missing";
                // The expected exception type comes from the Bitmap constructor itself, so the
                // test holds whatever type that constructor raises for a missing file.
                Exception expected = Record.Exception(() => new Bitmap(missing));
                Assert.IsType(expected.GetType(), Record.Exception(() => frm.AttachTextureFromFileName(ref frm.Tex[1], missing)));
            }
            // The file is deleted only after the form and its texture have been disposed.
            File.Delete(file);
        }

        /// <summary>
        /// Shows the dialog for a smoke object, checks that its single numeric field starts at the
        /// current time step with a positive minimum, enters a value, presses the named button and
        /// returns the resulting time step; either button must hide the dialog.
        /// </summary>
        private static float TimeStepAfter(Smoke2D smoke, decimal value, string button)
        {
            using (SettingsForm form = new SettingsForm(smoke))
            {
                form.Show();
                NumericUpDown field = form.Controls.OfType<NumericUpDown>().Single();
                Assert.Equal((decimal)smoke.timestep, field.Value);
                Assert.True(field.Minimum > 0);
                field.Value = value;
                form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                Assert.False(form.Visible);
                return smoke.timestep;
            }
        }

        [Fact]
        public void SettingsOkWritesTheTimeStepToTheSmokeAndCancelLeavesIt()
        {
            Smoke2D smoke = new Smoke2D(10, SimulationTests.NewDevice());
            Assert.Equal(0.02f, TimeStepAfter(smoke, 0.02m, "OK"));
            // The same smoke object is reused, so 0.02 here is the value written by the earlier
            // OK, and Cancel must not replace it with 0.5.
            Assert.Equal(0.02f, TimeStepAfter(smoke, 0.5m, "Cancel"));
        }

        /// <summary>
        /// Keys are applied in order to a fresh camera, and the view it sets on the device is
        /// returned.
        /// </summary>
        private static Matrix ViewAfter(Device device, params Key[] keys)
        {
            Camera cam = new Camera(0, 0, 10);
            foreach (Key k in keys)
                Input.InputKey(cam, k);
            cam.SetView(device);
            return device.Transform.View;
        }

        private static Matrix ViewAfterMouse(Device device, int x, int y)
        {
            Camera cam = new Camera(0, 0, 10);
            Input.InputMouse(cam, new MouseState(x, y), new Vector2());
            cam.SetView(device);
            return device.Transform.View;
        }

        [Fact]
        public void KeysMoveTurnAndRollTheView()
        {
            Device device = SimulationTests.NewDevice();
            // The camera starts 10 in front of the origin that it faces.
            Assert.Equal(10, ViewAfter(device).M43, 4);
            // W moves the camera 0.2 towards the origin, so M43 goes from 10 to 9.8; S moves it
            // back by 0.2, giving 10.2.
            Assert.Equal(9.8f, ViewAfter(device, Key.W).M43, 4);
            Assert.Equal(ViewAfter(device, Key.W), ViewAfter(device, Key.UpArrow));
            Assert.Equal(10.2f, ViewAfter(device, Key.S).M43, 4);
            Assert.Equal(ViewAfter(device, Key.S), ViewAfter(device, Key.DownArrow));
            // A and D strafe, which shows in the sign of the view's X translation M41; the arrows
            // turn (M13) and Q and E roll (M12).
            Assert.True(ViewAfter(device, Key.A).M41 > 0 && ViewAfter(device, Key.D).M41 < 0);
            Assert.True(ViewAfter(device, Key.LeftArrow).M13 > 0 && ViewAfter(device, Key.RightArrow).M13 < 0);
            Assert.True(ViewAfter(device, Key.Q).M12 > 0 && ViewAfter(device, Key.E).M12 < 0);
        }

        [Fact]
        public void MouseTurnsAndPitchesByTheSignOfTheMovement()
        {
            Device device = SimulationTests.NewDevice();
            // A zero mouse movement leaves the view unchanged.
            Assert.Equal(ViewAfter(device), ViewAfterMouse(device, 0, 0));
            Assert.Equal(ViewAfter(device, Key.RightArrow), ViewAfterMouse(device, 3, 0));
            // A movement of 3 and one of 40 give the same view, so only the sign of the movement
            // matters, with one fixed turn step each time, the same as an arrow key.
            Assert.Equal(ViewAfterMouse(device, 3, 0), ViewAfterMouse(device, 40, 0));
            Assert.Equal(ViewAfter(device, Key.LeftArrow), ViewAfterMouse(device, -3, 0));
            // Vertical movement pitches the view, and the sign of M23 follows the opposite sign of
            // y.
            Assert.True(ViewAfterMouse(device, 0, -3).M23 > 0 && ViewAfterMouse(device, 0, 3).M23 < 0);
        }
    }
}
