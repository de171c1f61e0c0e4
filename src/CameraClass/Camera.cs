using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace CameraClass
{
    /// <summary>
    /// Keeps one view matrix and changes it in place. Each call multiplies onto the current view,
    /// so the moves add up over time.
    /// </summary>
    public class Camera
    {
        //view - this variable will hold the view matrix
        private Matrix view;

        //the constructor creates and sets the view matrix
        public Camera(float strafe, float up, float forward)
        {
            //facing to (0,0,0)
            view = Matrix.LookAtLH(new Vector3(strafe, up, forward), new Vector3(), new Vector3(0, 1, 0));

        }

        //methods for changing the camera's orientation
        public void Turn(float amount)
        {
            // The rotation is applied after the existing view, so it turns around the camera's own
            // axis, not the world's.
            view.Multiply(Matrix.RotationY(amount));
        }
        public void AdjustPitch(float amount)
        {
            view.Multiply(Matrix.RotationX(amount));
        }
        public void Roll(float amount)
        {
            view.Multiply(Matrix.RotationZ(amount));
        }
        public void Move(float strafe, float up, float forward)
        {
            Vector3 offset = new Vector3(strafe, up, forward);
            view.Multiply(Matrix.Translation(offset));
        }
        //SetView - will set the view matrix in the graphics device
        public void SetView(Device dev)
        {
            dev.Transform.View = view;
        }


    }
}
