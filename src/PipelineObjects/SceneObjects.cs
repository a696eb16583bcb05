using Microsoft.Xna.Framework;

namespace PipelineObjects
{
    public struct Camera
    {
        public Vector3 position;
        public Vector3 target;
        public Vector3 up;
        public float fovDegrees;
        public float nearPlane;
        public float farPlane;
    }

    public struct DirectionalLight
    {
        public Vector3 direction;
        public Vector3 colour;
    }

    /// <summary> The light that casts the shadow map: its view and orthographic beam. </summary>
    public struct ShadowCaster
    {
        public Matrix view;
        public float beamWidth;
        public float nearPlane;
        public float farPlane;
    }
}
