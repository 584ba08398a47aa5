/*
 * Holds 3D model nodes and a minimal camera: each node fixes its view and projection from the
 * camera when it is built, then draws itself with its own rotation and translation.
 * Camera3D.DrawNode only forwards to the node's Draw, so the camera's position matters only when a
 * node is constructed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IxviRix
{
    public class Scene3DNode
    {
        public Model model;
        private Vector3 worldPosition = Vector3.Zero;
        private float modelRotation;
        public int ObjectType;
        public bool Active;

        public Vector3 Position
        {
            get { return worldPosition; }
            set { worldPosition = value; }
        }

        public float Rotation
        {
            get { return modelRotation; }
            set { modelRotation = value; }
        } 
 

        public Scene3DNode(Model model, Vector3 position, int modeltype, Camera3D camera)
        {
            this.model = model;
            worldPosition = position;
            ObjectType = modeltype;
            Active = true;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // View and projection are set once here, looking from the camera toward the
                    // world origin with Y up; moving the camera later does not change nodes that
                    // are already built.
                    effect.View = Matrix.CreateLookAt(camera.Position, Vector3.Zero, Vector3.Up);

                    // A 45 degree field of view with near plane 1 and far plane 10000; geometry
                    // outside that depth range is clipped.
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                            MathHelper.ToRadians(45.0f), camera.AspectRatio,
                            1.0f, 10000.0f);
                }
            }
 
        }

        public void Draw()
        {
            // Calculate the bone transforms
            Matrix[] transforms = new Matrix[model.Bones.Count];
            // Absolute transforms combine each bone with its parents, so meshes on child bones end
            // up in the right place.
            model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the mesh, using the effects set above.
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    // The bone transform comes first, then the Y rotation, then the translation,
                    // so the model spins about its own origin before it is placed at Position.
                    effect.World = transforms[mesh.ParentBone.Index] *
                        Matrix.CreateRotationY(modelRotation) *
                        Matrix.CreateTranslation(worldPosition);
                }
                mesh.Draw();
            }
        }
    }

    public class Camera3D
    {
        private Vector3 cameraPosition;

        public Vector3 Position
        {
            get { return cameraPosition; }
            set { cameraPosition = value; }
        }
        public float AspectRatio;

        public Camera3D(float aspectratio)
        {
            AspectRatio = aspectratio;
            cameraPosition = new Vector3(0,0, 0);
        }

        public void DrawNode(Scene3DNode node)
        {
            node.Draw();
        }
    }
}
