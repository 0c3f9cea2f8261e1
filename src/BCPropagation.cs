/*
 * Re-applies boundary-condition and support operations (loads, bolts, liners, beams and others)
 * onto imprinted copies of the model geometry. PropagateGeometry imprints helper primitives onto
 * each external volume leaf and registers an EmbeddedImprintNode. Those primitives come from wall,
 * dome and excavation-profile loads and bolts. The new node's sub-entities are grouped by the
 * primitive each triangle falls in, and for tunnel-derived seeds also by original face.
 * PropagateSingleOperation does nothing while the graph reports no imprinted nodes, so
 * PropagateGeometry has to run before PropagateBCOperations for face mapping to happen. The other
 * helpers position entities with the tunnel placement and orientation, offset a tunnel path to its
 * profile's box centre, find mesh sides lying on region planes, and walk excavation nodes down to
 * their external leaves.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Linq;
using RFC;
using System;
using TunnelDesigner;

namespace RS3
{
    public partial class BCPropagation
    {
        /// <summary>
        /// Returns the centre of the axis-aligned box around the entity's vertices. With no
        /// vertices, min stays at double.MaxValue and max at double.MinValue (which is -MaxValue),
        /// so each coordinate sums to 0 and the result is the origin.
        /// </summary>
        private Point3D GetCentral(Entity ent)
        {
            // Seeded with the extreme values so that the first vertex replaces them on every axis.
            Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);
            foreach (var v in ent.Vertices)
            {
                min.X = Math.Min(min.X, v.X);
                min.Y = Math.Min(min.Y, v.Y);
                min.Z = Math.Min(min.Z, v.Z);

                max.X = Math.Max(max.X, v.X);
                max.Y = Math.Max(max.Y, v.Y);
                max.Z = Math.Max(max.Z, v.Z);
            }

            return (min + max) / 2.0;
        }

        /// <summary>
        /// Applies the tunnel transformation to every region in the list. The regions are changed
        /// through their own methods, and the list itself is never reassigned.
        /// </summary>
        public static void OrientWithGlobalTransformations(Vector3D global_offset, ref List<devDept.Eyeshot.Entities.Region> ent, TunnelApplicationSettings data, double tol)
        {
            for (int i = 0; i < ent.Count; i++)
            {
                Entity e = ent[i];
                // Only the local copy e is passed by ref. The callee only mutates the entity, so
                // the region held in the list is the one that moves.
                OrientWithGlobalTransformationsAny(global_offset, ref e, data, tol);
            }
        }

        /// <summary>
        /// Does the same sequence as OrientWithGlobalTransformationsAny for a curve, but never
        /// rebuilds a Brep. The curve must also be an Entity, because every step goes through that
        /// cast.
        /// </summary>
        public static void OrientWithGlobalTransformations(Vector3D global_offset, ref ICurve ent, TunnelApplicationSettings data, double tol)
        {
            (ent as Entity).Translate(data.placement.X, data.placement.Y, data.placement.Z);
            (ent as Entity).Rotate(data.orientation.Trend, Vector3D.AxisZ, data.ref_point);
            (ent as Entity).Rotate(data.orientation.Plunge, Vector3D.AxisX, data.ref_point);

            (ent as Entity).Translate(-global_offset.X, -global_offset.Y, -(global_offset.Z));
            (ent as Entity).Regen(tol);
        }

        /// <summary>
        /// Moves the entity into global coordinates: placement translation, then trend about Z,
        /// then plunge about X, both about data.ref_point, then subtraction of the global offset.
        /// The rotations do not commute, so swapping them gives a different pose.
        /// </summary>
        public static void OrientWithGlobalTransformationsAny(Vector3D global_offset, ref Entity ent, TunnelApplicationSettings data, double tol)
        {
            ent.Translate(data.placement.X, data.placement.Y, data.placement.Z);
            ent.Rotate(data.orientation.Trend, Vector3D.AxisZ, data.ref_point);
            ent.Rotate(data.orientation.Plunge, Vector3D.AxisX, data.ref_point);

            // Subtracting the global offset last expresses the placed entity relative to that
            // offset rather than the absolute origin.
            ent.Translate(-global_offset.X, -global_offset.Y, -(global_offset.Z));
            // Regen refreshes the entity's cached geometry after the transforms. A Brep also needs
            // Rebuild to update its topology.
            ent.Regen(tol);
            if (ent is Brep)
            {
                (ent as Brep).Rebuild(tol);
            }
        }

        /// <summary>
        /// Builds a new path curve by shifting each path vertex from the profile's reference point
        /// to the centre of the profile's bounding box, in the profile frame at that vertex, then
        /// fitting a cubic spline through the shifted points. The model's own path and profile are
        /// cloned and left untouched.
        /// </summary>
        public Entity ProcessPath(TunnelDesignModel tm, double tol)
        {
            Entity path = (tm.Path.Path as Entity).Clone() as Entity;
            Entity profile = (tm.Profile.OuterCurve2D as Entity).Clone() as Entity;

            path = (path.Clone() as Entity);

            // Regen fills BoxMin and BoxMax, which are read on the next line.
            profile.Regen(tol);
            // Example: a profile box from (-5,-4) to (5,6) gives a centre of (0,1,0).
            Point3D profile_center = (profile.BoxMax + profile.BoxMin) / 2.0;

            // The path must be regenerated before its Vertices are read and before ClosestPointTo
            // and TangentAt are called on it.
            path.Regen(tol);

            List<Point3D> proccessed_path_points = path.Vertices.ToList();
            bool isleft = tm.Path.PathType == TunnelPathType.LEFT_HAND;
            foreach (Point3D pp in proccessed_path_points)
            {
                // The profile transformation and reference point do not depend on pp, but they are
                // fetched again on every iteration.
                Transformation prof_transformation = tm.Profile.GetProfileTransformation();
                Point3D prof_reference = tm.Profile.ReferencePt;

                double path_parameter;
                (path as ICurve).ClosestPointTo(pp, out path_parameter);
                Vector3D path_tangent = (path as ICurve).TangentAt(path_parameter);
                Point3D path_point = pp.Clone() as Point3D;

                // The result maps profile 2D coordinates into the 3D frame sitting on the path at
                // this vertex, oriented by the tangent and by the left- or right-hand path type.
                Transformation last_part = Aux.From2DTo3D(prof_reference as Point3D, path_point as Point3D, path_tangent, isleft) * prof_transformation;
                // The matrix is copied into a separate Transformation so that inverting it leaves
                // last_part intact for the later step.
                Transformation last_part_inv = new Transformation(last_part.Matrix);
                last_part_inv.Invert();
                // Brings the path vertex into the profile's own 2D frame.
                pp.TransformBy(last_part_inv);
                
                // Example: with the box centre at (0,1) and ReferencePt2D at (0,0), the vertex
                // moves 1 unit along profile Y before it is mapped back to 3D.
                pp.TransformBy(new Translation(profile_center.X - tm.Profile.ReferencePt2D.X, profile_center.Y - tm.Profile.ReferencePt2D.Y, 0));
                // Maps the shifted point back onto the path frame. The points inside
                // proccessed_path_points are moved by these calls, so the spline below goes
                // through the shifted positions.
                pp.TransformBy(last_part);
            }

            // The interpolated spline replaces the cloned path. Its shape passes through the
            // shifted vertices, not the original ones.
            path = devDept.Eyeshot.Entities.Curve.CubicSplineInterpolation(proccessed_path_points);
            path.Regen(tol);

            return path;
        }

        public double TOL { get; private set; }

        /// <summary>
        /// Evaluates the point and normal at the centre of the surface's parameter domain. Example:
        /// DomainU [0,2] and DomainV [0,1] give u0 = 1 and v0 = 0.5.
        /// </summary>
        private Tuple<Point3D, Vector3D> GetMeSurfaceQuery(Surface surf)
        {
            double u0 = (surf.DomainU.t1 + surf.DomainU.t0) / 2;
            double v0 = (surf.DomainV.t1 + surf.DomainV.t0) / 2;
            Point3D p = surf.Evaluate(u0, v0);
            Vector3D normal = surf.Normal(u0, v0);
            return new Tuple<Point3D, Vector3D>(p, normal);
        }
        /// <summary>
        /// Returns the surface normal near query_point. It first tries an exact inversion with a
        /// 1e-10 tolerance, then a projection onto the surface.
        /// </summary>
        private Vector3D GetMeSurfaceQuery(Surface surf, Point3D query_point)
        {
            double u, v;
            double project_u, project_v;
            Vector2D uv_param;

            if (surf.PointInversion(query_point, 1e-10, out u, out v, out uv_param))
            {
                return surf.Normal(u, v);
            }
            else if (surf.Project(query_point, out project_u, out project_v))
            {
                return surf.Normal(project_u, project_v);
            }
            else
            {
                // When both attempts report failure, the normal is evaluated at whatever u and v
                // the inversion call wrote out.
                return surf.Normal(u, v);
            }
        }

        /// <summary>
        /// Tests the point against the infinite plane of each region, not the region's bounded
        /// area, with a fixed 0.1 tolerance. It returns false for an empty list.
        /// </summary>
        private bool IsEdgeOnSurfs(Point3D p, List<devDept.Eyeshot.Entities.Region> surfs)
        {
            foreach (var surf in surfs)
            {
                if (Math.Abs(surf.Plane.DistanceTo(p)) < 0.1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Collects the edges of the geometry's faces whose bounding-box centre lies within 0.1 of
        /// any region plane. Each edge is visited through the face it belongs to.
        /// </summary>
        public IList<EntityPiece> GetEdgeSubents(GeometryNode geometry, List<devDept.Eyeshot.Entities.Region> surfs)
        {
            List<EntityPiece> edges = new List<EntityPiece>();
            var subents = geometry.Sub.GetFaceEntityPieces();
            foreach (var sub in subents)
            {
                foreach (var edge in geometry.Sub.GetEdgesOnFace(sub))
                {
                    // The edge entity is assumed to be a LinearPath. A missing bounding box means
                    // it was never regenerated, so Regen(1e-6) computes it before the centre is
                    // taken.
                    if ((edge.Entity as LinearPath).BoxMax == null)
                        (edge.Entity as LinearPath).Regen(1e-6);
                    Point3D edge_center = ((edge.Entity as LinearPath).BoxMax + (edge.Entity as LinearPath).BoxMin) / 2.0;
                    if (IsEdgeOnSurfs(edge_center, surfs))
                        edges.Add(edge);
                }
            }
            return edges;
        }

        /// <summary>
        /// For each given triangle, collects the sides whose midpoint lies on a region plane. The
        /// result holds one flat point list per triangle, with two consecutive points per matching
        /// side.
        /// </summary>
        public IList<IList<Point3D>> GetEdges(GeometryNode geometry, List<devDept.Eyeshot.Entities.Region> surfs, HashSet<IndexTriangle> triangles)
        {
            IList<IList<Point3D>> edges = new List<IList<Point3D>>();
            Mesh m = geometry.Sub.Mesh.Input;
            
            foreach (IndexTriangle tr in triangles)
            {
                int V1 = tr.V1;
                int V2 = tr.V2;
                int V3 = tr.V3;

                // The midpoint of each side is the test point. A side that crosses a plane but
                // does not lie in it usually fails this test.
                Point3D l12 = (m.Vertices[tr.V1] + m.Vertices[tr.V2]) / 2;
                Point3D l13 = (m.Vertices[tr.V1] + m.Vertices[tr.V3]) / 2;
                Point3D l23 = (m.Vertices[tr.V2] + m.Vertices[tr.V3]) / 2;

                IList<Point3D> points = new List<Point3D>();
                // The 1e-10 length check drops degenerate sides whose two ends coincide.
                if (IsEdgeOnSurfs(l12, surfs) && m.Vertices[V1].DistanceTo(m.Vertices[V2]) > 1e-10)
                {  
                    points.Add(m.Vertices[V1]);
                    points.Add(m.Vertices[V2]);
                }
                if (IsEdgeOnSurfs(l13, surfs) && m.Vertices[V1].DistanceTo(m.Vertices[V3]) > 1e-10)
                {
                    points.Add(m.Vertices[V1]);
                    points.Add(m.Vertices[V3]);
                }
                if (IsEdgeOnSurfs(l23, surfs) && m.Vertices[V2].DistanceTo(m.Vertices[V3]) > 1e-10)
                {
                    points.Add(m.Vertices[V2]);
                    points.Add(m.Vertices[V3]);
                }

                // Triangles with no matching side add no entry. Example: sides 1-2 and 2-3
                // matching give the list [V1, V2, V2, V3].
                if (points.Count > 0)
                {
                    edges.Add(points);
                }
            }

            return edges;
        }

        /// <summary>
        /// Returns mesh vertex index pairs for triangle sides lying on a region plane. A side
        /// shared by two triangles in the set is added once for each triangle.
        /// </summary>
        public IList<Tuple<int, int>> GetEdgeIndx(GeometryNode geometry, List<devDept.Eyeshot.Entities.Region> surfs, HashSet<IndexTriangle> triangles)
        {
            IList<Tuple<int,int>> edges = new List<Tuple<int, int>>();
            Mesh m = geometry.Sub.Mesh.Input;

            foreach (IndexTriangle tr in triangles)
            {
                int V1 = tr.V1;
                int V2 = tr.V2;
                int V3 = tr.V3;

                Point3D l12 = (m.Vertices[tr.V1] + m.Vertices[tr.V2]) / 2;
                Point3D l13 = (m.Vertices[tr.V1] + m.Vertices[tr.V3]) / 2;
                Point3D l23 = (m.Vertices[tr.V2] + m.Vertices[tr.V3]) / 2;

                // Unlike GetEdges, sides of length 0.01 or less are skipped here, so short sides
                // on the plane are left out as well as degenerate ones.
                if (IsEdgeOnSurfs(l12, surfs) && m.Vertices[V1].DistanceTo(m.Vertices[V2]) > 0.01)
                {
                    edges.Add(new Tuple<int, int>(V1, V2));
                }
                if (IsEdgeOnSurfs(l13, surfs) && m.Vertices[V1].DistanceTo(m.Vertices[V3]) > 0.01)
                {
                    edges.Add(new Tuple<int,int>(V1, V3));
                }
                if (IsEdgeOnSurfs(l23, surfs) && m.Vertices[V2].DistanceTo(m.Vertices[V3]) > 0.01)
                {
                    edges.Add(new Tuple<int, int>(V2, V3));
                }
            }

            return edges;
        }

        /// <summary>
        /// Returns true as soon as any triangle's centroid is within 0.1 of the plane. An empty
        /// mesh returns false.
        /// </summary>
        public bool HasTrianglesOnPlane(Mesh face_ent, Plane p)
        {
            for (int i = 0, num_tr = face_ent.Triangles.Length; i < num_tr; i++)
            {
                var tr = face_ent.Triangles[i];
                int i1 = tr.V1;
                int i2 = tr.V2;
                int i3 = tr.V3;
                Point3D center = (face_ent.Vertices[i1] + face_ent.Vertices[i2] + face_ent.Vertices[i3]) / 3.0;

                if (Math.Abs(center.DistanceTo(p)) < 0.1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Re-creates an operation on the graph for new parents and sub-entities. It uses a clone
        /// of the applied property and a copy of the duration, and picks the graph call by the
        /// operation's FileLabel string. Labels not listed here do nothing.
        /// </summary>
        private void ReapplyProp(RS3ModelGraph graph, PropertyApplicatorNode operation, IList<GeometryNode> parents, IList<EntityPiece> sub_entities)
        {

            PropertyData pdata = operation.AppliedProperty.Clone() as PropertyData;
            BoundaryApplicationDuration duration = new BoundaryApplicationDuration(operation.Duration);
            switch (operation.FileLabel)
            {
                case "LinerBCOperationNode":
                    graph.addLinerBC(parents, sub_entities, pdata, duration);
                    break;
                case "LinerOperationNode":
                    // The property is cast with as, so a property that is not LiningData reaches
                    // addLiningToGraph as null.
                    graph.addLiningToGraph(parents, sub_entities, pdata as LiningData, duration);
                    break;
                case "GWBCOperationNode":
                    graph.addGWBC(parents, sub_entities, pdata, duration);
                    break;
                case "DisplacementOperationNode":
                    graph.addDisplacement(parents, sub_entities, pdata, duration);
                    break;
                case "LoadOperationNode":
                    var iload_operation = operation as LoadOperationNode;
                    BCApplicationWizardParameters load_bcapp = new BCApplicationWizardParameters(iload_operation.bc_application_parameters);
                    // A load is added with empty extra piece lists, no other optional data, and a
                    // copy of its application parameters.
                    graph.AddLoad(parents, sub_entities, new List<EntityPiece>(), new List<EntityPiece>(), pdata, duration, null, null, load_bcapp);
                    break;
                case "PFPOperationNode":
                    var ipfp_operation = operation as PFPOperationNode;
                    PFPApplicationProperties pfpAppProps = new PFPApplicationProperties(ipfp_operation.PFPAppProps);
                    var pfp_locations = new List<Point3D>(ipfp_operation.Locations);
                    // A pattern keeps every location and its location-to-piece mapping. The single
                    // case uses only the first sub-entity and the first location, and First throws
                    // if either list is empty.
                    if (pfpAppProps.IsPattern)
                    {
                        var pfpLocationToPieceIndex = ipfp_operation.LocationToPieceIndex.ToDictionary(entry => entry.Key, entry => entry.Value);
                        graph.addPFPPatternToGraph(parents.ToList(), sub_entities.ToList(), pfp_locations, pfpLocationToPieceIndex, pfpAppProps, pdata as PFPData, duration);
                    }
                    else
                    {
                        graph.addPFPToGraph(sub_entities.First(), pfpAppProps, pfp_locations.First(), pdata as PFPData, duration);
                    }
                    break;
                case "BoltOperationNode":
                    var ibolt_operation = operation as BoltOperationNode;
                    BoltApplicationProperties boltAppProps = new BoltApplicationProperties(ibolt_operation.BoltAppProps);
                    var bolt_locations = new List<Point3D>(ibolt_operation.Locations);
                    if (boltAppProps.IsPattern)
                    {
                        var boltLocationToPieceIndex = ibolt_operation.LocationToPieceIndex.ToDictionary(entry => entry.Key, entry => entry.Value);
                        graph.addBoltPatternToGraph(parents.ToList(), sub_entities.ToList(), bolt_locations, boltLocationToPieceIndex, boltAppProps, pdata as RS3BoltData, duration);
                    }
                    else
                    {
                        // Only the single-bolt path passes the bolt's application parameters on to
                        // the graph.
                        var bolt_bcapp = new BCApplicationWizardParameters(ibolt_operation.bc_application_parameters);
                        graph.addBoltToGraph(sub_entities.First(), boltAppProps, bolt_locations.First(), pdata as RS3BoltData, duration, bolt_bcapp);
                    }
                    break;
                case "BeamOperationNode":
                    var ibeam_operation = operation as BeamOperationNode;
                    // The beam's application properties are read from its first child, which is
                    // cast to BeamGeometryNode. A beam operation with no children is skipped.
                    if (ibeam_operation.Children.Count >= 1)
                    {
                        var operation_beamgeom = ibeam_operation.Children.First() as BeamGeometryNode;
                        BeamApplicationProperties beamAppProps = new BeamApplicationProperties(operation_beamgeom.BeamAppProps);
                        graph.addBeamToGraph(parents.ToList(), sub_entities.ToList(), beamAppProps, pdata as BeamData, duration);
                    }
                    break;
                case "DynamicBCOperationNode":
                    // The same label covers two property types. The branch depends on the runtime
                    // type of the cloned property, and a property of any other type adds nothing.
                    if (pdata is DynamicBCData)
                    {
                        string total_res;
                        // The text returned through total_res is not used here.
                        graph.addDynamicBC(parents, sub_entities, pdata, duration, out total_res);
                    }
                    else if (pdata is DynamicLoadData)
                    {
                        graph.addDynamicLoad(parents, sub_entities, pdata, duration);
                    }
                    break;
            }
        }

        /// <summary>
        /// For each external volume leaf, imprints the helper primitives of that leaf's wall, dome
        /// and excavation-profile loads and bolts onto its input mesh. It then registers an
        /// EmbeddedImprintNode whose sub-entities group the imprinted triangles by primitive.
        /// </summary>
        public void PropagateGeometry(RS3Project project)
        {
            // The leaves are gathered before the imprint table is cleared, and a HashSet drops
            // repeated leaves.
            var seeds = new HashSet<GeometryNode>( project.RS3ModelGraph.getExternalVolumeLeaves());
            project.RS3ModelGraph.clearImprinted();
            foreach (var seed in seeds)
            {
                var load_ops = seed.Children.Where(i => i is LoadOperationNode).ToList();
                var bolt_ops = seed.Children.Where(i => i is BoltOperationNode).ToList();

                List<GeometryNode> prim_geoms = new List<GeometryNode>();
                List<Mesh> mesh_list = new List<Mesh>();
                foreach (var ld in load_ops)
                {
                    var load_app = (ld as LoadOperationNode).bc_application_parameters;
                    if (load_app != null)
                    {
                        if (load_app.mode == BCGeometryApplicationMode.WALL || load_app.mode == BCGeometryApplicationMode.DOME ||
                        load_app.mode == BCGeometryApplicationMode.EXCAVATION_PROFILE)
                        {
                            // Each qualifying operation gets its own primitive geometry node. The
                            // node is hidden from the visibility tree and the view, and its clean
                            // entity is used as a mesh.
                            var prim_geom = RFC.BCApplicationWizard.CreatePrimitiveForWizard(project, load_app);
                            prim_geoms.Add(prim_geom);
                            mesh_list.Add(prim_geom.CleanEntity as Mesh);
                            prim_geom.hide_from_visibility_tree = true;
                            prim_geom.IsVisibleOverride = false;
                        }
                    }
                }

                foreach (var bolt in bolt_ops)
                {
                    var bolt_app = (bolt as BoltOperationNode).bc_application_parameters;
                    if (bolt_app != null)
                    {
                        if (bolt_app.mode == BCGeometryApplicationMode.WALL || bolt_app.mode == BCGeometryApplicationMode.DOME ||
                        bolt_app.mode == BCGeometryApplicationMode.EXCAVATION_PROFILE)
                        {
                            var prim_geom = RFC.BCApplicationWizard.CreatePrimitiveForWizard(project, bolt_app);
                            prim_geoms.Add(prim_geom);
                            mesh_list.Add(prim_geom.CleanEntity as Mesh);
                            prim_geom.hide_from_visibility_tree = true;
                            prim_geom.IsVisibleOverride = false;
                        }
                    }
                }

                // A leaf with no qualifying loads or bolts gets no imprint node.
                if (mesh_list.Count == 0)
                    continue;

                BulkImprint he = new BulkImprint(seed.Sub.Mesh.Input, mesh_list);

                var face_mesh_om = he.output_mesh;
                // output_mapping is read below as a map from each output triangle index to the
                // index of the seed triangle it came from.
                var face_mesh_om_mapping = he.output_mapping;

                var new_node = new EmbeddedImprintNode(Guid.NewGuid().ToString(), seed, face_mesh_om, project.GeomGraph, face_mesh_om_mapping, true);
                project.RS3ModelGraph.addNode(new_node);
                // The lookup ties the seed to its imprint node. GetMapped relies on it when
                // operations are propagated.
                project.RS3ModelGraph.AddImprintedLookup(seed, new_node);

                // Keys 0 to mesh_list.Count - 1 stand for the primitives in list order. Key
                // mesh_list.Count collects triangles that fall inside none of them.
                var keyedset = new EntityOperators.Map.KeyedHashset<int, int> ();
                for (int i2 = 0, Num_tr = face_mesh_om.Triangles.Length; i2 < Num_tr; i2++)
                {
                    var tr = face_mesh_om.Triangles[i2];
                    bool da_fuq = false;
                    for (int j = 0; j < mesh_list.Count; j++)
                    {
                        var msh = mesh_list[j];
                        Point3D center = (face_mesh_om.Vertices[tr.V1] + face_mesh_om.Vertices[tr.V2] + face_mesh_om.Vertices[tr.V3]) / 3.0;

                        // The cheap bounding-box check comes before the exact inside test. A
                        // triangle inside two overlapping primitives is added under both keys.
                        if (Utility.IsPointInside(center, msh.BoxMin, msh.BoxMax, 0) && msh.IsPointInside(center))
                        {
                            keyedset.Add(j, i2);
                            da_fuq = true;
                        }
                    }
                    // Example: with two primitives, a triangle inside neither is filed under key
                    // 2.
                    if (!da_fuq)
                    {
                        keyedset.Add(mesh_list.Count, i2);
                    }
                }

                // Coming from a tunnel: update the keyed mapping so it represents faces instead of triangles
                if (IsTunnelNode(seed)   || seed is RS2SplittedNode)
                {
                    // For seeds derived from a tunnel or an RS2 split, the keys are renumbered so
                    // that each key stands for one pair of original seed face and primitive key.
                    var face_mapping_keyed_hashset = new EntityOperators.Map.KeyedHashset<int, int>();
                    List<int> triangle_ids = new List<int>();
                    int i_ = 0;
                    foreach (var tr in seed.Sub.Mesh.Ts)
                    {
                        // Triangle ids are 0 to n-1 in order, so face_ids can be indexed directly
                        // by seed triangle index.
                        triangle_ids.Add(i_);
                        i_++;
                    }
                    var face_ids = seed.Sub.FacesOfTriangles(triangle_ids);

                    // new_inverse[i2] is read as the set of keys under which output triangle i2
                    // was filed.
                    var new_inverse = keyedset.InverseMap(0);

                    Dictionary<Tuple<int, int>, int> hash_set_bitch = new Dictionary<Tuple<int, int>, int>();
                    for (int i2 = 0, Num_tr = face_mesh_om.Triangles.Length; i2 < Num_tr; i2++)
                    {
                        // Follows output triangle i2 back to its seed triangle, then to that
                        // triangle's original face.
                        int indexed_tri_id = face_mesh_om_mapping[i2];
                        int face_from_tunnel = face_ids[indexed_tri_id];
                        var f_ = new_inverse[i2].ToList();
                        
                        // Only triangles with exactly one key are kept, so a triangle inside two
                        // overlapping primitives is left out of the renumbered set.
                        if (f_.Count == 1)
                        {
                            int load_surface_id = (f_[0]);
                            var new_key = new Tuple<int, int>(face_from_tunnel, load_surface_id);
                            if (!hash_set_bitch.ContainsKey(new_key))
                            {
                                // Pairs get dense ids in the order first seen. Example: if the
                                // first triangle comes from face 4 and lies in primitive 1, the
                                // pair (4, 1) becomes key 0.
                                int val_k = hash_set_bitch.Count;
                                hash_set_bitch[new_key] = val_k;
                            }
                            face_mapping_keyed_hashset.Add(hash_set_bitch[new_key],i2);
                        }
                    }
                    keyedset = face_mapping_keyed_hashset;
                }
                ((EmbeddedImprintNode)new_node).Sub = new SubEntityList ( new_node, false, keyedset, null);
            }
        }
        /// <summary>
        /// Returns true when a node with excavation role has a TunnelGeometryNode somewhere among
        /// its ancestors. The walk climbs only through parents that also have excavation role.
        /// </summary>
        private bool IsTunnelNode(GeometryNode a)
        {
            if (a == null)
                return false;
            if (a.Role != CAD3DGraph.EXCAVATION_ROLE)
                return false;

            Stack<GeometryNode> stack = new Stack<GeometryNode>();
            HashSet<GeometryNode> visited = new HashSet<GeometryNode>();

            stack.Push(a);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                // The visited set stops shared ancestors from being expanded more than once.
                visited.Add(node);
                foreach (var parent in node.GetNextParentGeometry())
                {
                    if (parent is TunnelGeometryNode)
                        return true;
                    if (!visited.Contains(parent) && parent.Role == CAD3DGraph.EXCAVATION_ROLE && parent is GeometryNode)
                    {
                        stack.Push((GeometryNode)parent);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the faces, edges and point clouds selected by one operation onto the imprinted
        /// version of each visible parent. It stores the result in the graph's bc_lookup under each
        /// boundary child's UID.
        /// </summary>
        public void PropagateSingleOperation(PropertyApplicatorNode operation)
        {
            var srm = operation.GeomGraph.StagedProject as RS3Project;
            var mapping = new MeshMapping();

            if (!(srm.RS3ModelGraph.hasImprinted()))
                return;

            // pc1 gathers every mapped piece across all parents. The lists kept in bc_lookup hold
            // indices into it.
            var pc1 = new List<EntityPiece>();

            Dictionary<string, List<int>> bc_lookup = new Dictionary<string, List<int>>();

            var faces = operation.SubEntityPieces.Where(i => i.EntityLevel == EntityLevel.FACE).ToList();

            foreach (var ig in operation.Parents)
            {
                var merges = new List<int>();
                // Hidden geometry, such as the helper primitives created in PropagateGeometry, is
                // skipped.
                if (ig is GeometryNode && !(ig as GeometryNode).hide_from_visibility_tree )
                {
                    var ii = srm.RS3ModelGraph.GetMapped(ig as GeometryNode);
                    List<EntityPiece> facemappings = new List<EntityPiece>();
                    // When GetMapped returns the parent itself, nothing was imprinted there, and
                    // the operation's own faces on that parent are used unchanged.
                    if (ii == ig)
                    {
                        foreach (var c in faces)
                        {
                            if (c.Node.UID == (ig as GeometryNode).UID)
                                facemappings.Add(c);
                        }                      
                        // Example: if pc1 already holds 3 pieces and 2 faces are added, merges
                        // becomes [3, 4].
                        int num_entities = pc1.Count;
                        for (int i = 0; i < facemappings.Count; i++)
                        {
                            merges.Add(num_entities);
                            num_entities++;
                        }
                        pc1.AddRange(facemappings);
                    }
                    else if (ii is EmbeddedImprintNode)
                    {
                        var ii_tr = ii as EmbeddedImprintNode;

                        // The flag is true for loads whose mode is not vertex selection. It is
                        // also true for loads without application parameters, because the
                        // null-conditional comparison then yields false. The search direction
                        // defaults to the X axis.
                        bool is_bc_fuq = operation is LoadOperationNode && (!((operation as LoadOperationNode).bc_application_parameters?.mode == BCGeometryApplicationMode.VERTEX_SELECTION));
                        var search_orient = (operation as LoadOperationNode)?.bc_application_parameters?.search_direction ?? devDept.Geometry.Vector3D.AxisX;
                        facemappings = mapping.MapFaces(ig as GeometryNode, faces, ii_tr, is_bc_fuq, search_orient);
                        int num_entities = pc1.Count;
                        for (int i = 0; i < facemappings.Count; i++)
                        {
                            merges.Add(num_entities);
                            num_entities++;
                        }

                        pc1.AddRange(facemappings);
                    }
                    else
                    {
                        // Parents whose mapped node is neither themselves nor an imprint node are
                        // skipped, including their boundary children.
                        continue;
                    }

                    foreach (var child in operation.Children)
                    {
                        if (child is BoundaryApplicationGeometryNode)
                        {
                            var bcg = child as BoundaryApplicationGeometryNode;
                            switch (bcg.AppliedOn)
                            {
                                case EntityLevel.FACE:
                                    // A face child gets the faces mapped from its own parent's faces only.
                                    if (facemappings.Count() > 0 && new HashSet<devDept.Geometry.Point3D>(faces.Where(c => c.Node == ig).SelectMany(c => c.Entity.Vertices)).SetEquals(bcg.CleanEntity.Vertices))
                                    {
                                        bc_lookup[bcg.UID] = merges;
                                    }
                                    break;
                                case EntityLevel.EDGE:
                                    var edgemapping = mapping.MapEdge(ig as GeometryNode, bcg.Entity as MultiLinearPath, ii);
                                    // Edge indices add to any list already stored for the same
                                    // UID, so edges mapped from several parents end up together.
                                    var edge_merges = bc_lookup.TryGetValue(bcg.UID, out List<int> own_edges) ? own_edges : new List<int>();
                                    if (edgemapping.Count() > 0)
                                    {
                                        int num_entities = pc1.Count;
                                        for (int i = 0; i < edgemapping.Count; i++)
                                        {
                                            edge_merges.Add(num_entities);
                                            num_entities++;
                                        }
                                        bc_lookup[bcg.UID] = edge_merges;
                                        pc1.AddRange(edgemapping);
                                    }
                                    break;

                                case EntityLevel.POINTCLOUD:
                                    var vertexmapping = mapping.MapVertex(ig as GeometryNode, bcg.Entity as FastPointCloud, ii);
                                    // Point clouds build their indices the same way as edges.
                                    var vertex_merges = bc_lookup.TryGetValue(bcg.UID, out List<int> own_vertices) ? own_vertices : new List<int>();
                                    if (vertexmapping.Count() > 0)
                                    {
                                        int num_vertex_entities = pc1.Count;
                                        for (int i = 0; i < vertexmapping.Count; i++)
                                        {
                                            vertex_merges.Add(num_vertex_entities);
                                            num_vertex_entities++;
                                        }
                                        bc_lookup[bcg.UID] = vertex_merges;
                                        pc1.AddRange(vertexmapping);
                                    }
                                    break;
                            }
                        }

                    }
                }
            }
            // Only the first registration of a UID is stored in the graph, and only when something
            // was mapped. An entry already present in the graph is never replaced here.
            foreach (var ig in operation.Children)
            {
                var child = ig;
                if (child is BoundaryApplicationGeometryNode)
                {
                    var bcg = child as BoundaryApplicationGeometryNode;
                    if (!srm.RS3ModelGraph.bc_lookup.ContainsKey(bcg.UID) && pc1.Count!= 0 && bc_lookup.ContainsKey(bcg.UID)) { 
                        srm.RS3ModelGraph.bc_lookup[bcg.UID] = new Tuple<List<EntityPiece>, List<int>>(pc1, bc_lookup[bcg.UID]);
                    }
                }
            }
        }

        /// <summary>
        /// Sends each tunnel sequence operation in the graph to PropagateBCOperationSingleTunnel,
        /// one at a time.
        /// </summary>
        public void PropagateBCOperationsOnTunnels(RS3Project project)
        {
            var tunnel_ops  = project.RS3ModelGraph.Nodes.Where(i => i is TunnelSequenceOperationNode).Cast<TunnelSequenceOperationNode>().ToList();

            if (tunnel_ops.Count == 0)
                return;
            foreach (var tun_op in tunnel_ops)
            {
                PropagateBCOperationSingleTunnel(project, tun_op);
            }
        }

        /// <summary>
        /// Leaf BC operations are propagated only when imprinted nodes exist. The tunnel operations
        /// are handled afterwards in every case.
        /// </summary>
        public void PropagateBCOperations(RS3Project project)
        {
            if (project.RS3ModelGraph.hasImprinted())
            {
                var bc_operations = project.RS3ModelGraph.getBCLeaveOperations();
                foreach (var operation in bc_operations)
                {
                    PropagateSingleOperation(operation);
                }
            }

            PropagateBCOperationsOnTunnels(project);
        }

        /// <summary>
        /// Walks from an excavation node down to the external volume leaves below it and records
        /// them in bottom. It moves two levels at a time, from operation children to their geometry
        /// children, and follows only excavation-role nodes not yet in seen.
        /// </summary>
        public void GoToBottom(CAD3DGraph graph, GeometryNode a)
        {
            if (a == null)
                return;
            this.seen.Add(a);
            if (graph.GetIsExternalVolumeLeaf(a))
            {
                this.bottom.Add(a);
            }
            else
            {
                foreach (var b in (a as RFC.CAD3DNode).Children)
                {
                    foreach (var c in (b as RFC.CAD3DNode).Children)
                    {
                        if (c.Role == CAD3DGraph.EXCAVATION_ROLE && !this.seen.Contains(c as RFC.GeometryNode))
                        {
                            GoToBottom(graph, c as RFC.GeometryNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// seen and bottom are shared across calls to GoToBottom, which only ever adds to them.
        /// </summary>
        private HashSet<GeometryNode> seen = new HashSet<GeometryNode>();

        private HashSet<GeometryNode> bottom = new HashSet<GeometryNode>();

        private HashSet<EntityPiece> liner_seen = new HashSet<EntityPiece>();

        /// <summary>
        /// Finds the faces on model-leaf geometry that the face pieces selected on geom end up as.
        /// It follows face-id mappings through geom's descendant operations, using a boundary map
        /// built from the bottom nodes.
        /// </summary>
        private List<EntityPiece> GetAncestorSubs(HashSet<GeometryNode> bottoms, List<EntityPiece> subs_on_geom, GeometryNode geom, RS3ModelGraph GeomGraph)
        {
            List<EntityPiece> Res = new List<EntityPiece>();
            var startingNodes = new List<GeometryNode>();
            startingNodes.Add(geom);
            var boundaryMap = GeometryBoundaryMap.Create(new HashSet<GeometryNode>(bottoms));
            // Without a boundary map, nothing can be traced and the result is empty.
            if (boundaryMap == null)
                return Res;

            var uid2IGN = boundaryMap.UID2IGN.ToDictionary(kv => kv.Key, kv => kv.Value);
            HashSet<EntityPiece> all_subs = new HashSet<EntityPiece>();
            EntityOperators.Map.KeyedHashset<(string, int), (string, int)> fid2uidx = default, uidx2uidPair = default;
            foreach (var startingNode in startingNodes)
            {
                var a = startingNode;
                var descendants = new HashSet<CAD3DNode>();
                a.CollectDescendants(descendants);
                var fidMappedNodes = descendants.OfType<FidMappedOperationNode>();
                var geomNodes = descendants.OfType<GeometryNode>();
                // The && order matters: ConcatFid2Uidx fills fid2uidx, which MapFidsToEndNode then
                // needs, and neither runs unless both kinds of descendant exist. The end-node
                // predicate accepts only model-leaf geometry.
                if (fidMappedNodes.Any() && geomNodes.Any() && fidMappedNodes.ConcatFid2Uidx(ref fid2uidx) && FidMappedOperationNodeExtension.MapFidsToEndNode(a, uid2IGN, fid2uidx, node => { var end_geom = node as GeometryNode; return end_geom != null && GeomGraph.IsModelLeaf(end_geom); }, ref uidx2uidPair))
                {
                    foreach (var se in subs_on_geom.Where(i => i.EntityLevel == EntityLevel.FACE).OfType<EntityPiece>())
                    {
                        HashSet<(string, int)> uidPairs;
                        // A face is looked up by its owner's UID and its RefID. Each hit lists
                        // node UIDs and face indices on mapped end nodes.
                        if (uidx2uidPair.TryGetValue((startingNode.UID, se.RefID), out uidPairs))
                        {
                            foreach (var uidPair in uidPairs.ToList())
                            {
                                var mapped_geom = GeomGraph.getNodeFromID(uidPair.Item1);
                                if (mapped_geom != null && mapped_geom is GeometryNode)
                                {
                                    var faces = (mapped_geom as GeometryNode).Sub.GetFaceEntityPieces(new List<int> { uidPair.Item2 });
                                    // Gathering into a HashSet removes faces reached from more
                                    // than one selected face.
                                    all_subs.AddRange(faces);
                                }
                            }
                        }
                    }
                }
            }
            return all_subs.ToList();
        }

        /// <summary>
        /// Returns the distinct geometry nodes owning the given pieces, kept only if they are also
        /// in bottom.
        /// </summary>
        List<GeometryNode> GetParentsFromSubs(List<EntityPiece> ancestors, HashSet<GeometryNode> bottom)
        {
            var parent_geom = new HashSet<GeometryNode>();
            foreach (var anc in ancestors)
            {
                if (anc.Node is GeometryNode)
                {
                    parent_geom.Add(anc.Node as GeometryNode);
                }
            }
            parent_geom.IntersectWith(bottom);
            return parent_geom.ToList();
        }

        /// <summary>
        /// Keeps the pieces whose Node is g, in their original order.
        /// </summary>
        List<EntityPiece> GetSuentitiesOnGeom(List<EntityPiece> subents, GeometryNode g)
        {
            List<EntityPiece> subs = new List<EntityPiece>(subents.Count);
            foreach (var sub in subents)
            {
                if(sub.Node == g)
                {
                    subs.Add(sub);
                }
            }
            return subs;
        }

        void GetAncestorsFromSubentitis(List<EntityPiece> subents)
        {
        }
    }
}
