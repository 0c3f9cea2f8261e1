/*
 * Builds the material part of a compute file as text. It also provides geometry lookups that give
 * an anisotropic-surface normal for each mesh element. write_solid_materials writes a header and
 * then calls write_solid_material for each entry from get_solid_materials. That call emits solid
 * properties, then either user-defined parameters or stiffness, strength and datum-dependent
 * lines, and then the seepage block from write_solid_material_hydraulic. Normals pass from
 * get_anisotropic_surface_normals through GetAnisotropicSurfaceNormal to the static
 * GetAnisotropicSurfaceNormalVector, which fills per-surface caches of triangle centroids and an
 * R-tree of triangles on first use and then picks the triangle nearest the element centre.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Rocscience.RTree;

namespace RS3
{
	public partial class ComputeFileWriter
	{
		/// <summary>
		/// Returns an empty string unless some dependency is in use and the material is plastic
		/// Mohr-Coulomb isotropic without Duncan-Chang stiffness. Otherwise it appends up to two
		/// lines, cohesion first and friction angle second, each present only when its entry in
		/// DatumDependencyList is in use.
		/// </summary>
		private string get_datum_dependent(MaterialData m)
		{
			string txt = "";
			if (!m.IsAnyDatumDependencyInUse())
			{
				//if no datum dependency is in use, then skip this
				return txt;
			}

			//only Cohesion and Friction Angle are datum dependent
			//material solid must be MohrCoulomb Isotropic Plastic, and stiffness must be non-hyperbolic
			if (m.StrengthType == MaterialStrengthType.MOHR_COULOMB_ISOTROPIC &&
				m.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC &&
				((MohrCoulombStrength)m.Strength).IsPlastic)
			{

				//cohesion datum dependency input
				if (m.DatumDependencyList[DatumDependencyIndex.COHESION].inuse)
				{
					CohesionDatumDependency d = (CohesionDatumDependency)m.DatumDependencyList[DatumDependencyIndex.COHESION];
					// Type is written as 0 for a depth datum and 1 for anything else, but only the
					// Depth and Radial branches below append a line, so any other datum type adds
					// nothing.
					int type = d.datum_type == DepthRadial.Depth ? 0 : 1;

					double peak_change = d.peak_change;
					double datum = d.datum; //if this is vertical datum
					double Cx = d.Center.X; // if this is the radial datum, this is the center x
					double Cy = d.Center.Y;	// if this is the radial datum, this is the center y
					double Cz = d.Center.Z; // if this is the radial datum, this is the center Z
					double resChange = d.residual_change;
					// The change flag is fixed, so CchangeFlag is always written as 1; the two
					// cutoff flags come from the dependency and are written as 1 or 0.
					bool changeFlag = true;
					bool cutFlag = d.peak_cutoff;
					double cut = d.peak_cutoff_value;
					bool ressCutFlag = d.residual_cutoff;
					double resCut = d.residual_cutoff_value;

					// A depth datum writes the Cdatum level and a radial one writes the centre
					// coordinates in its place; every other field is identical between the two
					// lines.
					if (d.datum_type == DepthRadial.Depth)
					{
						txt += "  Ctype: " + type + " CChange: " + peak_change + " Cdatum: " + datum + " ResCchange: " + resChange + " CchangeFlag: " + (changeFlag ? 1 : 0) 
							+ " CcutoffFlag: " + (cutFlag ? 1 : 0) + " Ccutoff: " + cut + " ResCcutFlag: " + (ressCutFlag ? 1 : 0) + " ResCcutoff: " + resCut + Environment.NewLine;
					}

					else if (d.datum_type == DepthRadial.Radial)
					{
						txt += "  Ctype: " + type + " CChange: " + peak_change + " CCenterX: " + Cx + " CCenterY: " + Cy + " CCenterZ: " + Cz + " ResCchange: " + resChange + " CchangeFlag: " + (changeFlag ? 1 : 0)
							+ " CcutoffFlag: " + (cutFlag ? 1 : 0) + " Ccutoff: " + cut + " ResCcutFlag: " + (ressCutFlag ? 1 : 0) + " ResCcutoff: " + resCut + Environment.NewLine;
					}
				}

				//friction angle datum dependency input
				if (m.DatumDependencyList[DatumDependencyIndex.FRICTION_ANGLE].inuse)
				{
					FrictionAngleDatumDependency d = (FrictionAngleDatumDependency)m.DatumDependencyList[DatumDependencyIndex.FRICTION_ANGLE];
					int type = d.datum_type == DepthRadial.Depth ? 0 : 1;

					double peak_change = d.peak_change; 
					double datum = d.datum; //if this is vertical datum
                    double Cx = d.Center.X; // if this is the radial datum, this is the center x
                    double Cy = d.Center.Y; // if this is the radial datum, this is the center y
                    double Cz = d.Center.Z; // if this is the radial datum, this is the center Z
                    double resChange = d.residual_change;
					// As in the cohesion case, the change flag is fixed, so PhichangeFlag is
					// always written as 1.
					bool changeFlag = true;
					bool cutFlag = d.peak_cutoff;
					double cut = d.peak_cutoff_value;
					bool resCutFlag = d.residual_cutoff;
					double resCut = d.residual_cutoff_value;

					// Depth writes Phidatum and radial writes PCenterX/Y/Z, mirroring the cohesion
					// layout with Phi-prefixed keys.
					if (d.datum_type == DepthRadial.Depth)
					{
						txt += "  Ptype: " + type + " Phichange: " + peak_change + " Phidatum: " + datum + " ResPhichange: " + resChange + " PhichangeFlag: " + (changeFlag ? 1 : 0)
							+ " PhicutFlag: " + (cutFlag ? 1 : 0) + " Phicut: " + cut + " ResPhicutFlag: " + (resCutFlag ? 1 : 0) + " ResPhicut: " + resCut + Environment.NewLine;
					}

					else if (d.datum_type == DepthRadial.Radial)
					{
						txt += "  Ptype: " + type + " Phichange: " + peak_change + " PCenterX: " + Cx + " PCenterY: " + Cy + " PCenterZ: " + Cz + " ResPhichange: " + resChange + " PhichangeFlag: " + (changeFlag ? 1 : 0)
							+ " PhicutFlag: " + (cutFlag ? 1 : 0) + " Phicut: " + cut + " ResPhicutFlag: " + (resCutFlag ? 1 : 0) + " ResPhicut: " + resCut + Environment.NewLine;
					}
				}
			}

			return txt;
		}


		#region anisotropic surface
		/// <summary>
		/// True only for the three anisotropic strength types whose anisotropy definition is
		/// SURFACE. A null material, a Strength object of an unexpected class, or any other
		/// strength type all give false.
		/// </summary>
		bool is_material_anisotropic_surface(MaterialData m)
		{
			//anisotropic linear
			if(m?.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
				if (m.Strength is AnisotropicLinearStrength)
					return (m.Strength as AnisotropicLinearStrength).AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE;

			//Snowden Modified anisotropic linear
			if (m?.StrengthType == MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR)
				if (m.Strength is SnowdenAnisotropicLinearStrength)
					return (m.Strength as SnowdenAnisotropicLinearStrength).AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE;

			//generalized anisotropic
			if (m?.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
			{
				// Generalized anisotropy keeps its definition on a function chosen by
				// SelectedFunctionID, so that function must be looked up in
				// _anisotropic_functions.
				GeneralizedAnisotropicStrength anisoGeneralized = m.Strength as GeneralizedAnisotropicStrength;
				if (anisoGeneralized != null)
				{
					GeneralizedAnisotropicStrengthFunction f = null;
					try
					{
						f = _anisotropic_functions[anisoGeneralized.SelectedFunctionID];
					}
					catch (Exception)
					{
						// Any lookup failure, such as an ID absent from the collection, is treated
						// as not being a surface definition.
						return false;
					}

					return f.anisotropyDefinition == eAnisotropyDefinition.SURFACE;
				}
			}

			return false;

		}

		/// <summary>
		/// Picks, among candidate polygons, the one closest to pt and returns it, or null when the
		/// list is empty or every polygon throws. A polygon that contains pt competes by pt's
		/// distance to its fitted plane; otherwise it competes by the shortest distance from pt to
		/// its edges. Example: polygon A contains pt 0.2 from its plane and polygon B's nearest
		/// edge is 0.5 away, so A wins with min_dist 0.2.
		/// </summary>
		static List<Point3D> FindNearestPlanarPolyon(Point3D pt, IList<List<Point3D>> planar_polygons)
		{
			double min_dist = double.MaxValue;
			List<Point3D> ctr = null;

			foreach(List<Point3D> planar_ctr in planar_polygons) try
					{
						// Projecting onto the fitted plane and mapping back gives the foot point
						// used as the distance for the inside case.
						Plane plane = Utility.FitPlane(planar_ctr);
						Point2D ctr2d = plane.Project(pt);
						Point3D prjPt = plane.PointAt(ctr2d);

						// The region is regenerated before IsPointInside is asked.
						Region reg = new Region(new LinearPath(planar_ctr)); reg.Regen();
						double dist_pt_to_plane = pt.DistanceTo(prjPt);

						// A polygon that contains pt but is not closer than the current best falls
						// through to the edge test below, so it can still win on edge distance.
						if (reg.IsPointInside(pt) && dist_pt_to_plane < min_dist)
						{
							min_dist = dist_pt_to_plane;
							ctr = planar_ctr;
						}

						else
						{
							double min_dist_from_outer = double.MaxValue;
							int p1_idx = 0;
							// Edges run between consecutive vertices in list order, from (0,1) up
							// to (Count-2, Count-1); each distance uses the closest point on that
							// segment.
							for (int i = 1; i < planar_ctr.Count(); i++)
							{
								Segment3D outer = new Segment3D(planar_ctr[p1_idx], planar_ctr[i]);
								double T = outer.ClosestPointTo(pt);
								Point3D closest_i = outer.PointAt(T);
								double dist_i = pt.DistanceTo(closest_i);
								if (dist_i < min_dist_from_outer) min_dist_from_outer = dist_i;
								p1_idx++;
							}

							if (min_dist_from_outer < min_dist)
							{
								min_dist = min_dist_from_outer;
								ctr = planar_ctr;
							}
						}
					}
					catch (Exception e)
					{
						// A polygon whose plane fit or region throws is skipped, and the search
						// continues with the next one.
						var errMsg = e.Message;
					}
			return ctr;
		}


		/// <summary>
		/// Returns the X, Y and Z coefficients of the plane equation of a region built from the
		/// polygon, which form that plane's normal.
		/// </summary>
		static Vector3D GetPlanarPolygonNormal(IList<Point3D> polygon)
		{
			Region reg = new Region(new LinearPath(polygon)); reg.Regen();

			return new Vector3D(reg.Plane.Equation.X, reg.Plane.Equation.Y, reg.Plane.Equation.Z);
		}

		/// <summary>
		/// Returns one (surface number, normal) pair per surface of m that is registered in
		/// usedAnisotropicSurfaceID. Unregistered surfaces are dropped, and a material that is not
		/// an anisotropic surface yields an empty list. Any surface whose node is not a model leaf
		/// stops writing with an exception.
		/// </summary>
		IList<Tuple<int, Vector3D>> get_anisotropic_surface_normals(MaterialData m, int eID)
		{
			List<Tuple<int, Vector3D>> l = new List<Tuple<int, Vector3D>>();
			if (!is_material_anisotropic_surface(m))
				return l;

			foreach (string surfaceID in m.surface_ids())
			{
				RFC.CAD3DNode gnode = project.GeomGraph.getNodeFromID(surfaceID);
				// gnode goes through an as-cast, so a node that is not a GeometryNode reaches
				// IsModelLeaf as null.
				if (!project.GeomGraph.IsModelLeaf(gnode as GeometryNode))
				{
					throw new Exception("The compute file writing is trying to include an invalid anisotropic surface " + gnode.Name +
						". Please contact the tech support team of Examplesoft for further assistance.");
				}

				Tuple < int, Vector3D> surfaceID_n = GetAnisotropicSurfaceNormal(m, eID, surfaceID);
				if (surfaceID_n != null)
					l.Add(surfaceID_n);
			}
			return l;
		}


		/// <summary>
		/// Only surfaces already given a number in usedAnisotropicSurfaceID produce a result, and
		/// that number becomes the first tuple item. The instance caches are handed to the static
		/// method so their contents persist across elements.
		/// </summary>
		private Tuple<int, Vector3D> GetAnisotropicSurfaceNormal(MaterialData m, int eID, string surfaceID)
		{
			if (!usedAnisotropicSurfaceID.ContainsKey(surfaceID))
			{
				return null;
			}
			var n = GetAnisotropicSurfaceNormalVector(m, eID, surfaceID,
				project.RS3ModelGraph, anisotropicSurfaceID_to_Ctr, anisotropicSurfaceID_to_Tri);
			return Tuple.Create(usedAnisotropicSurfaceID[surfaceID], n);
		}


		/// <summary>
		/// Static, so the caches are supplied by the caller. Returns null when the node is not a
		/// GeometryNode, has no CleanEntity, or m is null; otherwise it returns the normal of the
		/// mesh triangle nearest the centre of element eID.
		/// </summary>
		public static Vector3D GetAnisotropicSurfaceNormalVector(MaterialData m, int eID, string surfaceID,
			RS3ModelGraph graph, 
			Dictionary<string, List<Point3D>> anisotropicSurfaceIDToCtr,
			Dictionary<string, RTree<List<Point3D>>> anisotropicSurfaceIDToTri)
		{
			RFC.CAD3DNode gnode = graph.getNodeFromID(surfaceID);
			RFC.GeometryNode geomNode;
			if (gnode is RFC.GeometryNode)
				geomNode = gnode as RFC.GeometryNode;
			else
				return null;
			
			//cache the centroids, bounding box dictionary for future
			if (!anisotropicSurfaceIDToCtr.ContainsKey(geomNode.UID) || !anisotropicSurfaceIDToTri.ContainsKey(geomNode.UID))
			{
				// The surface is meshed and indexed only when either cache lacks its UID, so later
				// elements of the same surface reuse both caches.
				var e = geomNode.CleanEntity;
				if (e == null) return null;
				devDept.Eyeshot.Entities.Mesh msh = RFC.Geometer.ConvertToMesh(e, null, false, true);
				// A null material returns here after meshing but before anything is stored, so
				// nothing is cached for this UID.
				if (m == null)
					return null;
				double tol = RFC.Geometer.getTolerance(msh);
				List<Point3D> c = new List<Point3D>();
				RTree<List<Point3D>> rtree = new RTree<List<Point3D>>();
				Point3D min_xyz = null, max_xyz = null;
				foreach(IndexTriangle triIdx in msh.Triangles)
				{
					Point3D p1 = msh.Vertices[triIdx.V1].Clone() as Point3D;
					Point3D p2 = msh.Vertices[triIdx.V2].Clone() as Point3D;
					Point3D p3 = msh.Vertices[triIdx.V3].Clone() as Point3D;
					// The centroid is the vertex average; for example (0,0,0), (3,0,0) and (0,3,0)
					// give (1,1,0).
					c.Add((p1 + p2 + p3) / 3);

					List<Point3D> tri = new List<Point3D>() { p1, p2, p3 };
					// min_xyz and max_xyz are filled by reference for this triangle using the mesh
					// tolerance, then become its R-tree rectangle, whose constructor takes the x
					// and y bounds before the z bounds.
					RFC.Geometer.ComputeBoundingBoxMinSize(tri, tol, ref min_xyz, ref max_xyz);
					Rocscience.RTree.Rectangle rect = new Rocscience.RTree.Rectangle(min_xyz.X, min_xyz.Y, max_xyz.X, max_xyz.Y, min_xyz.Z, max_xyz.Z);
					rtree.Add(rect, tri);
				}
				anisotropicSurfaceIDToCtr[geomNode.UID] = c;
				anisotropicSurfaceIDToTri[geomNode.UID] = rtree;
			}
			
			var centers = anisotropicSurfaceIDToCtr[geomNode.UID];
			var anisotropicSurface_Tri = anisotropicSurfaceIDToTri[geomNode.UID];
			Point3D ePt = graph.FEMeshNode.Msh.GetElementCentre(eID);

			//find broad yet distinct area to search for the nearest 
			double max_dist = centers.Min(p => Point3D.DistanceSquared(p, ePt));
			max_dist = Math.Sqrt(max_dist);
			max_dist *= 1.1;
			Rocscience.RTree.Point ePt_RTree = new Rocscience.RTree.Point(ePt.X, ePt.Y, ePt.Z);
			var ctrs = anisotropicSurface_Tri.Nearest(ePt_RTree, max_dist);

			// The R-tree returns triangles, so each candidate is treated as a planar polygon.
			var ctr = FindNearestPlanarPolyon(ePt, ctrs); //the already flattened nearest centers will be fed in and see which one of the triangle is the nearest one

			// If no candidate survives, every triangle intersecting the tree's full bounds is
			// searched instead.
			if (ctr == null)
			{
				var fail_ctrs = anisotropicSurface_Tri.Intersects(anisotropicSurface_Tri.getBounds()); //find entire box
				ctr = FindNearestPlanarPolyon(ePt, fail_ctrs);
			}

			return GetPlanarPolygonNormal(ctr);
		}

		#endregion
		#region solid materials

		/// <summary>
		/// Undrained only when a groundwater setting exists, its method is not steady state, both
		/// arguments are non-null, and the material's behavior at stage s is UNDRAINED.
		/// </summary>
		bool is_undrained(MaterialData m, Stage s)
		{
			//if gw is analyzed by steady state, then element material behavior no longer matter
			//however, we still include this input in compute file writing for the solid material in case of further usages in the future

			if (project?.GWSetting == null) return false;

			if (project.GWSetting.Method == GWMethod.STEADY_STATE)
				return false;

			if (m == null || s == null) return false;
			return m.MaterialBehaviorAtStage(s) == MaterialData.MaterialBehaviorTypes.UNDRAINED;
		}

		/// <summary>
		/// Output order is the name, the solid properties line, then either user-defined parameters
		/// or stiffness, optional unloading stiffness, strength and datum-dependent lines, and
		/// finally the seepage block.
		/// </summary>
		private string write_solid_material(string material_name, MaterialData m, Stage s)
		{
			RS3Project project = this.project;
			string str = "";
			str += material_name + Environment.NewLine;
			str += " solid properties:" + Environment.NewLine;

			//if body force is included
			// use buoyant body force in case of unsaturated soils
			int field_NOT_body_force = (m.InitialConditions.InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY ||
				m.InitialConditions.InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY) ? 1 : 0;
			// BodyForceSolid is 1 when the initial loading includes body force. BodyForceFluid is
			// 1 only for transient saturated or unsaturated groundwater with the
			// add-fluid-body-force option set.
			int add_fluid_body_force = ((project.GWSetting.Method == GWMethod.TRANSIENT_SATURATED || project.GWSetting.Method == GWMethod.TRANSIENT_UNSATURATED) && project.GWSetting.is_add_fluid_body_force) ? 1 : 0;

			double porosity;
			// Porosity n is derived from void ratio e as e/(1+e), so e = 0.5 gives 0.333.
			if (m.Hydraulic.IsPorosity == MaterialData.UnitWeightPorosity.VOID_RATIO)
				porosity = m.Hydraulic.VoidRatio / (1.0 + m.Hydraulic.VoidRatio);
			else
				porosity = m.Hydraulic.Porosity;




			// Solid density is the unit weight left after removing the pore fluid share, taken per
			// solid volume and divided by gravity: rhoS = (γ − γw·n) / ((1 − n)·g). With γ = 20,
			// γw = 9.81, n = 0.4 and g = 9.81 this is 16.076 / 5.886 ≈ 2.731; rhoF is γw/g.
			str += 
			  "  rhoS: " + ((m.InitialConditions.UnitWeight - project.GWSetting.PoreFluidWeight * porosity) / ((1 - porosity) * project.AnalysisSetting.GravityMagnitude())).ToString() +
			  "  rhoF: " + (project.GWSetting.PoreFluidWeight / project.AnalysisSetting.GravityMagnitude()).ToString() +
			  "  porosity: " + porosity.ToString() +
			  "  Ks: " + m.SolidParticleBulkModulus.ToString() +
			  "  Kf: " + project.GWSetting.fluid_bulk_modulus.ToString() +
			  //material properties
			  "  BodyForceSolid: " + field_NOT_body_force.ToString() +
			  "  BodyForceFluid: " + add_fluid_body_force.ToString() +
			  "  ResetStress: " + ((m.ResetElementStressOnMaterialChange ? 1 : 0)).ToString() +
			  "  isUndrained: " + ((is_undrained(m, s) ? 1 : 0)).ToString();

			str += "  Gravity: " + project.AnalysisSetting.GravityMagnitude().ToString();


			str += Environment.NewLine;

			// User-defined materials replace the stiffness, strength and datum sections with their
			// own parameter text.
			if (m.isUserDefinedMaterial)
				str += get_material_user_defined_parameters(m, s) + Environment.NewLine;
			else
			{


				// The listed strength types get no general stiffness line here; every other type
				// writes it ahead of strength.
				if (m.StrengthType != MaterialStrengthType.CH_SOIL &&
					m.StrengthType != MaterialStrengthType.CY_SOIL &&
					m.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
					m.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
					m.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
					m.StrengthType != MaterialStrengthType.SOFT_SOIL &&
					m.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
					m.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
					m.StrengthType != MaterialStrengthType.NORSAND &&
					m.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
				{
					str += get_material_stiffness(m, s, false) + Environment.NewLine;
				}
				// When unloading is enabled, the unloading stiffness and a second stiffness block
				// (third argument true) are written, even for the strength types skipped above.
				if (m.Stiffness.UseUnloading)
				{
					str += " Elastic_Unloading: " + m.Stiffness.UnloadingStiffness.ToString() + Environment.NewLine;
					str += get_material_stiffness(m, s, true) + Environment.NewLine;
				}

				var strength = get_material_strength(m, s);
				// The line break is added only for non-empty strength text, so an empty strength
				// leaves no blank line.
				str += strength + ((strength == "") ? "" : Environment.NewLine);
				//ref dependent starts
				str += get_datum_dependent(m);
				//ref dependent ends
			}

			// The seepage block is written for every material, whether user-defined or not.
			str += write_solid_material_hydraulic(m, s);

			return str;
		}

		/// <summary>
		/// Writes the permeability tensor for stage s in the project units, then a conductivity
		/// block chosen by the hydraulic model class. A water content block follows only for
		/// transient unsaturated analysis. The branches test with is in a fixed order, so a model
		/// class matching none of them writes no conductivity line.
		/// </summary>
		private string write_solid_material_hydraulic(MaterialData m, Stage s)
		{
			RS3Project project = this.project;
			string str = "";

			str += " seepage properties:" + Environment.NewLine;

			// hydraulic permeability physical units (F/L^3)*T/FL = (1/T)*L^3/L^3 = 1/T
			double kxx, kyy, kzz, kyz, kxz, kxy;
			m.Hydraulic.getPermeabilityTensorAtStage(s, project.AnalysisSetting.Units, out kxx, out kyy, out kzz, out kyz, out kxz, out kxy);

			str += "  kxx: " + kxx + "  kyy: " + kyy + "  kzz: " + kzz + "  kyz: " + kyz + "  kxz: " + kxz + "  kxy: " + kxy + Environment.NewLine;

			//conductivity function
			if (m.Hydraulic.Model is BrooksCoreyModel)
			{
				BrooksCoreyModel d = (BrooksCoreyModel)m.Hydraulic.Model;
				// bubbling pressure physical units (F/L^2)*L = F/L^2
				str += "  conductivity: Brook_Corey" + Environment.NewLine +
					"    Brook_lambda: " + d.PoreSizeIndexAtStage(s) + "    Brook_hb(F/L2): " + d.BubblingPressureAtStage(s) + Environment.NewLine;
			}
			else if (m.Hydraulic.Model is FredlundXingModel)
			{
				FredlundXingModel d = (FredlundXingModel)m.Hydraulic.Model;
				// air entry physical units (F/L^2)*L = F/L 
				str += "  conductivity: Fredlund" + Environment.NewLine + "    Fred_A(F/L2): " + d.FredXingAAtStage(s) + "    Fred_B: " + d.FredXingBAtStage(s) +
					"    Fred_C: " + d.FredXingCAtStage(s) + "    AirEntryPressure: " + d.AirEntryPressureAtStage(s) + Environment.NewLine;
			}
			else if (m.Hydraulic.Model is GardnerModel)
			{
				GardnerModel d = (GardnerModel)m.Hydraulic.Model;
				str += "  conductivity: Gardner" + Environment.NewLine + "    Gardner_a(1/L): " + d.GardnerAAtStage(s) + "    Gardner_n: " + d.GardnerNAtStage(s) +
					"    AirEntryPressure: " + d.AirEntryPressureAtStage(s) + Environment.NewLine;
			}
			else if (m.Hydraulic.Model is SimpleHydraulicModel)
			{
				str += "  conductivity: Simple" + Environment.NewLine;
			}
			else if (m.Hydraulic.Model is VanGenuchtenModel)
			{
				VanGenuchtenModel d = (VanGenuchtenModel)m.Hydraulic.Model;
				str += "  conductivity: Van_Genuchten" + Environment.NewLine + "    Van_alpha(1/L): " + d.VanGnuAlphaAtStage(s) +
					"    Van_n: " + d.VanGnuNAtStage(s) + "    Van_m: " + d.VanGnuMAtStage(s) + "    AirEntryPressure: " + d.AirEntryPressureAtStage(s) +
					Environment.NewLine;
			}

			else if (m.Hydraulic.Model is CustomHydraulicModel)
			{
				CustomHydraulicModel d = (CustomHydraulicModel)m.Hydraulic.Model;
				str += "  conductivity: Custom" + Environment.NewLine +
					"    nump: " + d.PermeabilityPoints.Count().ToString() + Environment.NewLine;
				// Points are written in reverse and suction is negated into pressure; with three
				// points, row 1 is point 2 and row 3 is point 0.
				for (int i = 0; i < d.PermeabilityPoints.Count(); i++)
				{
					// matric suction physical units (F/L^2)
					var permeability = d.PermeabilityPoints[d.PermeabilityPoints.Count() - i - 1].Permeability;
					// Each permeability is converted through the special permeability conversion
					// for the project units before it is written.
					var permeability_converted = Units.PermeabilitySpecialConversions_GlobalUnits(project.AnalysisSetting.Units, permeability, false);
					
					str += "    " + (i + 1) + //i is going from low pressure to high pressure, and file writing needs to go from high to low
					  " pressure(F/L2): " + (-d.PermeabilityPoints[d.PermeabilityPoints.Count() - i - 1].MatricSuction) +
					  //permeability physical units (FT/L^3) = (L/T)*T/L^2 = L/L^2 = 1/L
					  " cond: " + permeability_converted +
					  Environment.NewLine;
				}
			}

			// Water content part
			if (project.GWSetting.Method == GWMethod.TRANSIENT_UNSATURATED)
			{
				// Apart from the custom table, every water content line carries Mv.
				// AirEntryPressure is written as 0.0 unless the model's UseAirEntryPressure is
				// set, and the simple model always writes 0.
				if (m.Hydraulic.Model is BrooksCoreyModel)
				{
					BrooksCoreyModel d = (BrooksCoreyModel)m.Hydraulic.Model;
					str += "  watercontent: Brook_Corey" + Environment.NewLine +
					"    Brook_lambda: " + d.PoreSizeIndexAtStage(s) + "    Brook_hb(F/L2): " + d.BubblingPressureAtStage(s)
					+ "    Mv: " + m.Hydraulic.MVAtStage(s) + "    AirEntryPressure: " + (d.UseAirEntryPressure ? d.AirEntryPressureAtStage(s) : 0.0) +
					"    WC_Sat: " + m.Hydraulic.WCSatAtStage(s) + "    WC_Res: " + m.Hydraulic.WCResAtStage(s) + Environment.NewLine;
				}
				else if (m.Hydraulic.Model is FredlundXingModel)
				{
					FredlundXingModel d = (FredlundXingModel)m.Hydraulic.Model;
					str += "  watercontent: Fredlund" + Environment.NewLine + "    Fred_A(F/L2): " + d.FredXingAAtStage(s) + "    Fred_B: " + d.FredXingBAtStage(s) +
					"    Fred_C: " + d.FredXingCAtStage(s) + "    Mv: " + m.Hydraulic.MVAtStage(s) + "    AirEntryPressure: " + (d.UseAirEntryPressure ? d.AirEntryPressureAtStage(s) : 0.0) +
					"    WC_Sat: " + m.Hydraulic.WCSatAtStage(s) + "    WC_Res: " + m.Hydraulic.WCResAtStage(s) + Environment.NewLine;
				}
				else if (m.Hydraulic.Model is GardnerModel)
				{
					GardnerModel d = (GardnerModel)m.Hydraulic.Model;
					str += "  watercontent: Gardner" + Environment.NewLine + "    Gardner_a(1/L): " + d.GardnerAAtStage(s) + "    Gardner_n: " + d.GardnerNAtStage(s) +
					"    Mv: " + m.Hydraulic.MVAtStage(s) + "    AirEntryPressure: " + (d.UseAirEntryPressure ? d.AirEntryPressureAtStage(s) : 0.0) +
					"    WC_Sat: " + m.Hydraulic.WCSatAtStage(s) + "    WC_Res: " + m.Hydraulic.WCResAtStage(s) + Environment.NewLine;
				}
				else if (m.Hydraulic.Model is SimpleHydraulicModel)
				{
					str += "  watercontent: Simple" + Environment.NewLine +
						"    Mv: " + m.Hydraulic.MVAtStage(s) + "    AirEntryPressure: " + (0.0).ToString() + Environment.NewLine;
				}
				else if (m.Hydraulic.Model is VanGenuchtenModel)
				{
					VanGenuchtenModel d = (VanGenuchtenModel)(m.Hydraulic.Model);
					str += "  watercontent: Van_Genuchten" + Environment.NewLine + "    Van_alpha(1/L): " + d.VanGnuAlphaAtStage(s) +
					"    Van_n: " + d.VanGnuNAtStage(s) + "    Van_m: " + d.VanGnuMAtStage(s) + "    Mv: " + m.Hydraulic.MVAtStage(s) +
					"    AirEntryPressure: " + (d.UseAirEntryPressure ? d.AirEntryPressureAtStage(s) : 0.0) +
					"    WC_Sat: " + m.Hydraulic.WCSatAtStage(s) + "    WC_Res: " + m.Hydraulic.WCResAtStage(s) + Environment.NewLine;
				}
				else if (m.Hydraulic.Model is CustomHydraulicModel)
				{
					CustomHydraulicModel d = (CustomHydraulicModel)m.Hydraulic.Model;
					str += "  watercontent: Custom" + Environment.NewLine + 
						"    Mv: " + (project.isHydraulicCustomModel_Mv_And_WaterContentTable_used() ? m.Hydraulic.MVAtStage(s) : 0).ToString () +
						"    AirEntryPressure: " + (d.UseAirEntryPressure ? d.AirEntryPressureAtStage(s) : 0.0) + Environment.NewLine;
					// When the project-wide custom Mv and water content table is not in use, Mv is
					// written as 0 and numq as 0 with no rows. Otherwise the rows follow the same
					// reversed order and sign as the permeability table.
					int n = project.isHydraulicCustomModel_Mv_And_WaterContentTable_used() ? d.WaterContentPoints.Count() : 0;
					str += "    numq: " + n + Environment.NewLine;
					for (int i = 0; i < n; i++)
					{
						// matric suction physical units (F/L^2)
						str += "    " + (i + 1) + //i is going from low pressure to high pressure, and file writing needs to go from high to low
						  " pressure(F/L2): " + (-d.WaterContentPoints[d.WaterContentPoints.Count() - i - 1].MatricSuction) +
						  // water content is a unitless physical decimal, the length will offset itself
						  " w(Volumetric): " + (d.WaterContentPoints[d.WaterContentPoints.Count() - i - 1].WaterContent) +
						  Environment.NewLine;
					}
				}
			}
			return str;
		}

		//write only the materials that are present in the stage
		private void write_solid_materials(Stage s)
		{
			// Nothing is written when no solid materials are used. The first stage always writes
			// its section; any later stage writes only when it appears in
			// stage_to_usedSolidMaterial.
			Stage first_stages = project.Stages.First();

			//if no solid materials are defined, just skip. If no element is defined for this stage, also skip
			//solid materials are required for spanner, therefore exactly one material must be defined
			if (!usedSolidMaterials.Any())
				return;


			if (s != first_stages && !stage_to_usedSolidMaterial.ContainsKey(s))
				return;

			//returns either the material in used from this stage or just return all materials
			fw.WriteLine("material types:");
			int upperbound, lowerbound;
			// A null entry list still leaves the header followed by a blank line.
			IReadOnlyList<SolidMaterialEntry> material_entries = get_solid_materials(s, out upperbound, out lowerbound);
			if (material_entries != null)
				foreach (SolidMaterialEntry m in material_entries)
				{
					fw.Write(write_solid_material(m.Name, m.Data, s));
				}
			fw.WriteLine();
		}


		#endregion
	}
}
