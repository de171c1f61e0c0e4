// Stand-in for Managed DirectX 1.1, namespace Microsoft.DirectX: the vectors and matrices that the
// program uses. They are computed for real, with Direct3D's left-handed, row-vector conventions, on
// top of System.Numerics.
using System;
using Numerics = System.Numerics;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float valueX, float valueY)
        {
            X = valueX;
            Y = valueY;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float valueX, float valueY, float valueZ)
        {
            X = valueX;
            Y = valueY;
            Z = valueZ;
        }

        internal Numerics.Vector3 ToNumerics()
        {
            return new Numerics.Vector3(X, Y, Z);
        }
    }

    /// <summary>
    /// A 4x4 matrix that transforms row vectors, so A * B applies A first, then B.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        private Matrix(Numerics.Matrix4x4 value)
        {
            M11 = value.M11; M12 = value.M12; M13 = value.M13; M14 = value.M14;
            M21 = value.M21; M22 = value.M22; M23 = value.M23; M24 = value.M24;
            M31 = value.M31; M32 = value.M32; M33 = value.M33; M34 = value.M34;
            M41 = value.M41; M42 = value.M42; M43 = value.M43; M44 = value.M44;
        }

        private Numerics.Matrix4x4 ToNumerics()
        {
            return new Numerics.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        public static Matrix Identity
        {
            get { return new Matrix(Numerics.Matrix4x4.Identity); }
        }

        public static Matrix Translation(Vector3 offset)
        {
            return new Matrix(Numerics.Matrix4x4.CreateTranslation(offset.ToNumerics()));
        }

        public static Matrix Translation(float x, float y, float z)
        {
            return Translation(new Vector3(x, y, z));
        }

        public static Matrix RotationX(float angle)
        {
            return new Matrix(Numerics.Matrix4x4.CreateRotationX(angle));
        }

        public static Matrix RotationY(float angle)
        {
            return new Matrix(Numerics.Matrix4x4.CreateRotationY(angle));
        }

        public static Matrix RotationZ(float angle)
        {
            return new Matrix(Numerics.Matrix4x4.CreateRotationZ(angle));
        }

        /// <summary>
        /// Left-handed view matrix: the camera at cameraPosition looks along +z towards cameraTarget.
        /// </summary>
        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Numerics.Vector3 eye = cameraPosition.ToNumerics();
            Numerics.Vector3 zAxis = Numerics.Vector3.Normalize(cameraTarget.ToNumerics() - eye);
            Numerics.Vector3 xAxis = Numerics.Vector3.Normalize(Numerics.Vector3.Cross(cameraUpVector.ToNumerics(), zAxis));
            Numerics.Vector3 yAxis = Numerics.Vector3.Cross(zAxis, xAxis);
            return new Matrix(new Numerics.Matrix4x4(
                xAxis.X, yAxis.X, zAxis.X, 0,
                xAxis.Y, yAxis.Y, zAxis.Y, 0,
                xAxis.Z, yAxis.Z, zAxis.Z, 0,
                -Numerics.Vector3.Dot(xAxis, eye), -Numerics.Vector3.Dot(yAxis, eye), -Numerics.Vector3.Dot(zAxis, eye), 1));
        }

        /// <summary>
        /// Left-handed perspective projection that maps depth znearPlane..zfarPlane to 0..1.
        /// </summary>
        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            float yScale = 1.0f / (float)Math.Tan(fieldOfViewY / 2);
            float zScale = zfarPlane / (zfarPlane - znearPlane);
            return new Matrix(new Numerics.Matrix4x4(
                yScale / aspectRatio, 0, 0, 0,
                0, yScale, 0, 0,
                0, 0, zScale, 1,
                0, 0, -znearPlane * zScale, 0));
        }

        public static Matrix Invert(Matrix source)
        {
            Numerics.Matrix4x4 result;
            Numerics.Matrix4x4.Invert(source.ToNumerics(), out result);
            return new Matrix(result);
        }

        public static Matrix Multiply(Matrix left, Matrix right)
        {
            return new Matrix(left.ToNumerics() * right.ToNumerics());
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return Multiply(left, right);
        }

        /// <summary>
        /// Multiplies this matrix by source in place, so source is applied after it.
        /// </summary>
        public void Multiply(Matrix source)
        {
            this = Multiply(this, source);
        }
    }
}
