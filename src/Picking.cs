namespace BoxEdit3D
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Turns the current mouse position into a world-space ray and tests it against boxes, the
    /// visible gizmo and the ground plane.
    /// </summary>
    class Picking
    {
        private GraphicsDeviceManager m_graphics;

        public Picking(GraphicsDeviceManager graphics)
        {
            m_graphics = graphics;
        }

        /// <summary>
        /// The ray is built from the live mouse state, so a call made after the mouse has moved
        /// picks a different point than the click did.
        /// </summary>
        public Ray CalculatePickingRay(Matrix projectionMatrix, Matrix viewMatrix)
        {
            Vector2 mousePosition;
            MouseState state = Mouse.GetState();
            mousePosition.X = state.X;
            mousePosition.Y = state.Y;

            Matrix invertedViewMatrix = Matrix.Invert(viewMatrix);

            Vector3 rayDirectionNormalized;
            // The mouse pixel is mapped to -1..1 and divided by the projection scale. With a width
            // of 800 and the mouse at x = 600, that gives (1200 / 800 - 1) = 0.5 before the
            // division by M11.
            rayDirectionNormalized.X =
                (((2.0f * mousePosition.X) / m_graphics.GraphicsDevice.Viewport.Width) - 1) /
                projectionMatrix.M11;
            // Screen Y grows downward while view-space Y grows upward, so the value is negated.
            // The mouse at y = 0 maps to +1 / M22.
            rayDirectionNormalized.Y =
                -(((2.0f * mousePosition.Y) / m_graphics.GraphicsDevice.Viewport.Height) - 1) /
                projectionMatrix.M22;
            // In a right-handed view space the camera looks down -Z, so the direction has a depth
            // of -1 before it is rotated into world space.
            rayDirectionNormalized.Z = -1.0f;

            Vector3 rayDirection;
            // Only the 3x3 rotation part of the inverted view is applied, because a direction must
            // not pick up the camera translation. The result is not normalized, so hit distances
            // are in units of this vector's length.
            rayDirection.X =
                (rayDirectionNormalized.X * invertedViewMatrix.M11) +
                (rayDirectionNormalized.Y * invertedViewMatrix.M21) +
                (rayDirectionNormalized.Z * invertedViewMatrix.M31);
            rayDirection.Y =
                (rayDirectionNormalized.X * invertedViewMatrix.M12) +
                (rayDirectionNormalized.Y * invertedViewMatrix.M22) +
                (rayDirectionNormalized.Z * invertedViewMatrix.M32);
            rayDirection.Z =
                (rayDirectionNormalized.X * invertedViewMatrix.M13) +
                (rayDirectionNormalized.Y * invertedViewMatrix.M23) +
                (rayDirectionNormalized.Z * invertedViewMatrix.M33);

            Vector3 rayOrigin;
            // The translation row of the inverted view matrix is the camera position in world
            // space.
            rayOrigin.X = invertedViewMatrix.M41;
            rayOrigin.Y = invertedViewMatrix.M42;
            rayOrigin.Z = invertedViewMatrix.M43;

            return new Ray(rayOrigin, rayDirection);
        }

        /// <summary>
        /// Returns true when a box, a gizmo part or the ground plane was hit. At most one of
        /// pickedBox and pickedGizmoPart ends up non-negative, and planeIntersection is only set
        /// when neither is hit.
        /// </summary>
        public bool PerformPicking(Matrix projectionMatrix, Matrix viewMatrix, Scene scene, Gizmo gizmo, 
            out int pickedBox, out int pickedGizmoPart, out Vector3 planeIntersection)
        {
            bool result = false;
            pickedBox = -1;
            pickedGizmoPart = -1;
            planeIntersection = Vector3.Zero;

            Ray pickingRay = CalculatePickingRay(projectionMatrix, viewMatrix);
            // Boxes and gizmo parts share one running minimum, so a gizmo part only wins when it
            // is nearer than every box.
            float intersectionMinimalDistance = float.MaxValue;

            for (int i = 0; i < scene.numberOfBoxes(); i++)
            {
                // Every box is tested against the same cube model and differs only by its
                // transform.
                float? intersectionDistance = RayIntersectsModel(pickingRay, Box.cubeModel, scene.getBox(i).getTransformMatrix());
                if (intersectionDistance != null                            // picking ray intersects with model
                    && intersectionDistance < intersectionMinimalDistance)  // models is closer than other models
                {
                    intersectionMinimalDistance = (float)intersectionDistance;
                    pickedBox = i;
                    result = true;
                }
            }

            if (gizmo.isVisible())
            {
                for (int i = 0; i < gizmo.getNumberOfGizmoParts(); i++)
                {
                    float? intersectionDistance = RayIntersectsModel(pickingRay, gizmo.getGizmoPart(i), gizmo.getTransformMatrix());
                    if (intersectionDistance != null                            // picking ray intersects with model
                        && intersectionDistance < intersectionMinimalDistance)  // models is closer than other models
                    {
                        intersectionMinimalDistance = (float)intersectionDistance;
                        // A nearer gizmo part clears an earlier box hit so that the caller sees
                        // only one picked object.
                        pickedBox = -1;
                        pickedGizmoPart = i;
                        result = true;
                    }
                }
            }


            // The ground plane is tried only when nothing else was hit. It is the plane y = 0, and
            // only hits in front of the camera count.
            if (!result)
            {
                Plane movementPlane = new Plane(new Vector4(0.0f, 1.0f, 0.0f, 0.0f));
                float intersectionDistance;
                if (PlaneIntersectRay(ref movementPlane, ref pickingRay, out intersectionDistance))
                {
                    // A negative distance means the plane lies behind the camera, for example when
                    // the camera sits below y = 0 and looks down. Such hits are ignored.
                    if (intersectionDistance > 0.0f)
                    {
                        planeIntersection = pickingRay.Position + intersectionDistance * pickingRay.Direction;
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Intersects a plane with a ray
        /// </summary>
        /// <param name="p">The plane</param>
        /// <param name="r">The ray</param>
        /// <param name="fDist">Distance of the intersection along the ray</param>
        /// <returns>true, if there is an intersection, false otherwise</returns>
        public static bool PlaneIntersectRay(ref Plane p, ref Ray r, out float fDist)
        {
            fDist = 0.0f;
            float NormalDotDirection = Vector3.Dot(p.Normal, r.Direction);
            // The test uses an exact zero, so a ray that is nearly parallel to the plane still
            // returns a very large distance.
            if (NormalDotDirection == 0.0f)
                return false;           // ray is parallel to plane

            float NormalDotPosition = Vector3.Dot(p.Normal, r.Position);
            // The result is the ray parameter t where dot(n, o + t*d) + D = 0. It can be negative,
            // and callers must reject that case themselves.
            fDist = -((NormalDotPosition + p.D) / NormalDotDirection);
            return true;
        }

        /// <summary>
        /// Transforms the ray into model space instead of transforming every vertex. Because the
        /// direction is not renormalized, the returned distance stays comparable in world terms
        /// across models.
        /// </summary>
        public static float? RayIntersectsModel(Ray ray, Model model, Matrix transformMatrix)
        {
            Matrix inverseTransform = Matrix.Invert(transformMatrix);
            ray.Position = Vector3.Transform(ray.Position, inverseTransform);
            ray.Direction = Vector3.TransformNormal(ray.Direction, inverseTransform);

            // The tag must be a dictionary that holds a flat "Vertices" array, three entries per
            // triangle. A missing key throws KeyNotFoundException, and a vertex count that is not
            // a multiple of 3 overruns the array.
            Dictionary<string, object> tag = (Dictionary<string, object>)model.Tag;
            if (tag == null)
            {
                throw new InvalidOperationException(
                    "Model.Tag is not set correctly. Make sure your model " +
                    "was built using the custom TrianglePickingProcessor.");
            }

            // Null means no triangle was hit. Otherwise it holds the nearest hit over all
            // triangles.
            float? minimalIntersectionDistance = null;

            Vector3[] vertices = (Vector3[])tag["Vertices"];

            for (int i = 0; i < vertices.Length; i += 3)
            {
                float? currentDistance;
                RayIntersectsTriangle(ref ray, ref vertices[i], ref vertices[i + 1], ref vertices[i + 2], out currentDistance);

                // check if there was an intersection with this triangle
                if (currentDistance != null)
                {
                    // check if there was an intersection with another triangle before (and if the other intersection is closer)
                    if ((!minimalIntersectionDistance.HasValue) || (currentDistance < minimalIntersectionDistance))
                    {
                        minimalIntersectionDistance = currentDistance;
                    }
                }
            }

            return minimalIntersectionDistance;
        }



        /// <summary>
        /// Calculates the intersection between a ray and an triangle
        /// </summary>
        /// <param name="ray">The ray</param>
        /// <param name="vertex1">First vertex of the triangle</param>
        /// <param name="vertex2">Second vertex of the triangle</param>
        /// <param name="vertex3">Third vertex of the triangle</param>
        /// <param name="result">If there is no intersection null otherwise the distance to the triangle</param>
        public static void RayIntersectsTriangle(ref Ray ray, ref Vector3 vertex1, ref Vector3 vertex2, ref Vector3 vertex3, out float? result)
        {
            //Triangle-ray intersection

            //The algorithm I used can be found at 
            //http://www.cs.virginia.edu/~gfx/Courses/2003/ImageSynthesis/papers/Acceleration/Fast%20MinimumStorage%20RayTriangle%20Intersection.pdf
            //This method is called: Fast, Minimum Storage Ray+Triangle Intersection


            //Find vectors for two edges sharing the vertex1
            Vector3 edge1 = vertex2 - vertex1;
            Vector3 edge2 = vertex3 - vertex1;

            //Begin calculating determinant - also used to calculate U parameter
            Vector3 directionCrossEdge2;
            Vector3.Cross(ref ray.Direction, ref edge2, out directionCrossEdge2);

            //if determinant is near zero, ray lies in plane of triangle
            float determinant;
            Vector3.Dot(ref edge1, ref directionCrossEdge2, out determinant);

            // A determinant near zero means the ray is parallel to the triangle's plane. Back
            // faces give a negative determinant and are still tested, so there is no culling.
            if (determinant > -float.Epsilon && determinant < float.Epsilon)
            {
                result = null;     //no intersection
                return;
            }

            float inverseDeterminant = 1.0f / determinant;

            //calculate distance from vertex to ray origin
            Vector3 distanceVector = ray.Position - vertex1;

            // Calculate u parameter and test bound
            float triangleU;
            Vector3.Dot(ref distanceVector, ref directionCrossEdge2, out triangleU);
            // u and v are barycentric coordinates. A hit lies inside the triangle only when u >=
            // 0, v >= 0 and u + v <= 1.
            triangleU *= inverseDeterminant;
            //The intersection lies outside of the triangle
            if (triangleU < 0f || triangleU > 1f)
            {
                result = null;          //no intersection
                return;
            }


            //Prepare to test v parameter
            Vector3 distanceCrossEdge1;
            Vector3.Cross(ref distanceVector, ref edge1, out distanceCrossEdge1);

            //Calculate V paramter and test bound
            float triangleV;
            Vector3.Dot(ref ray.Direction, ref distanceCrossEdge1, out triangleV);
            triangleV *= inverseDeterminant;
            //The intersection lies outside of the triangle
            if (triangleV < 0f || triangleU + triangleV > 1f)
            {
                result = null;      //no intersection
                return;
            }

            float rayDistance;
            Vector3.Dot(ref edge2, ref distanceCrossEdge1, out rayDistance);
            // This is the distance along the unnormalized ray direction. A hit exactly at the
            // origin (0) still counts.
            rayDistance *= inverseDeterminant;
            //The intersection is "behing" the ray
            if (rayDistance < 0f)
            {
                result = null;     //no intersection
                return;
            }

            //Moeller and Trumbore stop here, but we need the closest intersection only
            result = rayDistance;
        }

    } // end of class Picking
} // end of namespace BoxEdit3D
