/*
 * Writes the pile/forepole and beam parts of a staged compute file for one stage, and formats
 * groundwater boundary conditions as nodal and flux strings. For each pile or beam geometry node
 * active at the stage, elements installed at that stage take new IDs from the shared eID and nID
 * counters and are written as node, element and forepole blocks to fw. Elements whose removal
 * stage is this stage produce delete blocks, using the eID stored on them when they were
 * installed. Piles can also add a point force or a prescribed displacement at the head or tip. IDs
 * are kept zero-based and written one-based.
 */
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Compression;
using System.Windows;

namespace RS3
{
	public partial class ComputeFileWriter
    {
        /// <summary>
        /// Returns 0 for any element that is not a PFPInterfaceElement and 0 for perfectly plastic
        /// skin resistance. Constant resistance is interpolated linearly along the pile, and
        /// multilinear resistance comes from a piecewise-linear function of the distance from the
        /// head. An end-bearing spring returns 1 in both of those cases.
        /// </summary>
        double get_pfp_element_traction(RFC.Stage s, IPFPElement p, PFPData pfp_prop, devDept.Geometry.Point3D pfpHeadLocation, devDept.Geometry.Point3D pfpEndLocation, bool isEndBearingSpring)
        {
            double traction = 0;
            if (!(p is PFPInterfaceElement)) { return traction; }

            PFPInterfaceElement i_elem = p as PFPInterfaceElement;
            switch (pfp_prop.SkinResistance)
            {
                case SkinResistanceType.Constant:
                    double tracTop = pfp_prop.MaxTractionTopAtStage(s);
                    double tracBottom = pfp_prop.MaxTractionBottomAtStage(s);

                    // The location defaults to the first node. Shaft elements use the midpoint of
                    // their first two nodes instead, and Connection elements keep the first node.
                    devDept.Geometry.Point3D elem_location = p.nodes.First();
                    if (i_elem.type == PFPInterfaceElement.PFPInterfaceType.Shaft)
                    {
                        devDept.Geometry.Point3D n_1 = p.nodes[0];
                        devDept.Geometry.Point3D n_2 = p.nodes[1];
                        elem_location = (n_1 + n_2) / 2.0;
                    }
                    else if (i_elem.type == PFPInterfaceElement.PFPInterfaceType.Connection)
                    {
                        elem_location = p.nodes.First();
                    }

                    // The ratio is the distance from the end divided by the head-to-end length, so
                    // the end gets tracBottom and the head gets tracTop. Example: tracTop 10,
                    // tracBottom 4, length 20 and element 5 from the end give 6 * 0.25 + 4 = 5.5.
                    traction = (tracTop - tracBottom) * (elem_location.DistanceTo(pfpEndLocation) / pfpHeadLocation.DistanceTo(pfpEndLocation)) + tracBottom;
                    // The computed value is replaced for end-bearing springs, so their
                    // interpolation result is discarded.
                    traction = isEndBearingSpring ? 1 : traction;
                    break;
                case SkinResistanceType.Perfectlyplastic:
                    traction = 0; break;
                case SkinResistanceType.PayloadMatchedMultilinear:
                    devDept.Geometry.Point3D elem_location_tracMatch = p.nodes.First();
                    if (i_elem.type == PFPInterfaceElement.PFPInterfaceType.Shaft)
                    {
                        devDept.Geometry.Point3D n_1 = p.nodes[0];
                        devDept.Geometry.Point3D n_2 = p.nodes[1];
                        elem_location_tracMatch = (n_1 + n_2) / 2.0;
                    }
                    else if (i_elem.type == PFPInterfaceElement.PFPInterfaceType.Connection)
                    {
                        elem_location_tracMatch = p.nodes.First();
                    }

                    // This distance is measured from the head, unlike the Constant case, which
                    // measures from the end.
                    double shaftMidLength = elem_location_tracMatch.DistanceTo(pfpHeadLocation);
                    // The multilinear curve value at this distance is scaled by the stage's
                    // multilinear factor.
                    traction = isEndBearingSpring ? 1 : PiecewiseLinearInterpolation.interpolatePieceWiseLinearFunction(pfp_prop.MultiLinearProps, shaftMidLength) * pfp_prop.StageFactors[s].MultiLinear_MultiLinear;
                    break;
            }
            return traction;
        }

        /// <summary>
        /// Processes every active pile/forepole geometry node for stage s. Add-node, add-element
        /// and add-forepole blocks are written per branch as they are built. Delete, force and
        /// restraint blocks are gathered across all nodes and written once at the end.
        /// </summary>
        private void write_pile_forepoles(Stage s)
        {
            // With no pile elements at all, nothing is written for this stage.
            if (pfp_elements == null || !pfp_elements.Any())
                return;

            var stagedproject = (RFC.StagedProject)project;
            var pfp_geom_nodes = project.RS3ModelGraph.getLeaves(false).OfType<PFPGeometryNode>().ToList();
            SortedDictionary<int, devDept.Geometry.Point3D> node_data = new SortedDictionary<int, devDept.Geometry.Point3D>();
            List<string> element_data = new List<string>();
            List<string> pfp_data = new List<string>();
            List<string> removed_elem_data = new List<string>();
            List<string> forceData = new List<string>();
            List<string> solidRestraintData = new List<string>();

            foreach (PFPGeometryNode pfp_node in pfp_geom_nodes)
            {
                Stage install_stage = (pfp_node.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                Stage remove_stage = (pfp_node.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
                // lessThan is a strict stage comparison, so a node is processed from its
                // installation stage through its removal stage inclusive.
                if (stagedproject.lessThan(s, install_stage) || stagedproject.lessThan(remove_stage, s))
                    continue;

                // Elements are stored per geometry node UID and grouped by branch number. The
                // branch index also selects the matching StartLocations and EndLocations entries.
                ILookup<int, IPFPElement> pfp_elems = pfp_elements[pfp_node.UID];
                PFPData pfp_prop = ((pfp_node.ParentOperation as PFPOperationNode).AppliedProperty as PFPData);
                for (int branch_number = 0; branch_number < pfp_node.StartLocations.Count(); branch_number++)
                {
                    List<IPFPElement> pfpi_elements = pfp_elems[branch_number].ToList();
                    for (int i = 0; i < pfpi_elements.Count(); i++)
                    {
                        IPFPElement pfp_elem = pfpi_elements[i];
                        // Only elements installed at this stage get IDs and are written. Elements
                        // installed earlier keep the eID assigned back then, which the removal
                        // pass below relies on.
                        if (pfp_elem.install_stage.Equals(s))
                        {
                            // Every pile element type draws from the one eID counter, so element
                            // numbers stay unique across piles, beams and other writers that share
                            // it.
                            if (pfp_elem is PFPElement)
                            {
                                (pfp_elem as PFPElement).eID = eID;
                                eID++;
                            }
                            else if (pfp_elem is PFPInterfaceElement)
                            {
                                (pfp_elem as PFPInterfaceElement).eID = eID;
                                eID++;
                            }
                            else if (pfp_elem is PFPConnectionElement)
                            {
                                (pfp_elem as PFPConnectionElement).eID = eID;
                                eID++;
                            }

                            // Only pile segments get node IDs here, and their list is rebuilt. The
                            // first segment and every non-first node draw fresh IDs. A later
                            // segment's first node reuses node 1 of the element before it in the
                            // branch list, so segments share a joint: A gets n, n+1, and B gets
                            // n+1, n+2.
                            if (pfp_elem is PFPElement)
                            {
                                pfp_elem.nIDs.Clear();
                                for(int j = 0; j < pfp_elem.nodes.Count(); j++)
                                {
                                    int nID_elem = -1;
                                    if(pfp_elem == pfpi_elements.First() || j != 0)
                                    {
                                        nID_elem = this.nID;
                                        this.nID++;
                                    }
                                    else
                                    {
                                        int pforepoleIndex = pfpi_elements.IndexOf(pfp_elem);
                                        nID_elem = pfpi_elements[pforepoleIndex-1].nIDs[1];
                                    }
                                    pfp_elem.nIDs.Add(nID_elem);
                                }
                            }

                            // An end-located spring on a pile is flagged as a bearing spring and
                            // passed on to write_add_pfp_element.
                            bool isBearingSpring = false;
                            if( pfp_elem is PFPInterfaceElement)
                            {
                                PFPInterfaceElement pfpInterfaceElem = pfp_elem as PFPInterfaceElement;
                                if (pfp_prop.IsPile && pfpInterfaceElem.spring_location == PFPInterfaceElement.PFPSpringLocation.End)
                                {
                                    isBearingSpring = true;
                                }
                            }
                            var (elementData, addedNodes) = write_add_pfp_element(s, pfp_elem, pfp_prop, pfp_node.PFPAppProps, pfp_node.StartLocations[branch_number], pfp_node.EndLocations[branch_number], isBearingSpring);
                            // Pile segments go to the add elements block; interface and connection
                            // elements go to the add forepoles block.
                            if (pfp_elem is PFPElement) { element_data.Add(elementData); } else { pfp_data.Add(elementData); }

                            // The SortedDictionary keeps only the first location for each node ID,
                            // so a shared joint is written once, and writes nodes in ascending ID
                            // order.
                            foreach (var node_n_loc in addedNodes)
                            {
                                if (!node_data.ContainsKey(node_n_loc.Item1))
                                {
                                    node_data.Add(node_n_loc.Item1, node_n_loc.Item2);
                                }
                            }
                        }
                    }

                    // One force or restraint string is built per branch, but these are written
                    // only after all nodes, in their own blocks.
                    if (pfp_prop.HasForceDisplacement)
                    {
                        switch (pfp_prop.ForceDisplacementType)
                        {
                            case ForceType.Force:
                                {
                                    forceData.Add(write_pile_forepoles_point_force_or_displacement(pfpi_elements, pfp_prop, s));
                                    break;
                                }
                            case ForceType.Displacement:
                                {
                                    solidRestraintData.Add(write_pile_forepoles_point_force_or_displacement(pfpi_elements, pfp_prop, s));
                                    break;
                                }
                        }
                    }

                    // The node block is written before the element blocks that reference those
                    // nodes. All three lists are cleared so the next branch starts empty.
                    if (node_data.Any())
                    {
                        fw.WriteLine("add nodes:");
                        foreach (var node_n_loc in node_data)
                        {
                            fw.Write(write_add_node(node_n_loc.Key, node_n_loc.Value));
                        }
                        fw.WriteLine();
                    }
                    node_data.Clear();

                    if (element_data.Any())
                    {
                        fw.WriteLine("add elements:");
                        foreach (string elem_str in element_data)
                            fw.Write(elem_str);
                        fw.WriteLine();
                    }
                    element_data.Clear();

                    if (pfp_data.Any())
                    {
                        fw.WriteLine("add forepoles:");
                        foreach (string pfp_str in pfp_data)
                            fw.Write(pfp_str);
                        fw.WriteLine();
                    }
                    pfp_data.Clear();
                }

                // Removal looks at every element of every branch of this node, installed at any
                // earlier stage, and gathers the eIDs whose removal stage is s.
                var remRange = new List<int>();
                for (int branch_number = 0; branch_number < pfp_node.StartLocations.Count(); branch_number++)
                {
                    foreach (var pfp_elem in pfp_elems[branch_number].ToList())
                    {
                        if (pfp_elem.remove_stage.Equals(s))
                        {
                            remRange.Add(pfp_elem.eID);
                        }
                    }
                }

                if (remRange.Any())
                {
                    var removeData = write_remove_elements(remRange);
                    removed_elem_data.Add(removeData);
                }

            }
            // Deletions, forces and restraints from all geometry nodes are written once each,
            // after every node has been processed.
            if (removed_elem_data.Any())
            {
                fw.WriteLine("delete elements:");
                foreach (string rem_elem_str in removed_elem_data)
                    fw.WriteLine(rem_elem_str);
                fw.WriteLine();
            }

            if (forceData.Any())
            {
                fw.WriteLine("forces:");
                foreach (var force in forceData)
                    fw.WriteLine(force);
                fw.WriteLine();
            }

            if (solidRestraintData.Any())
            {
                fw.WriteLine("solid restraints:");
                foreach (var restraint in solidRestraintData)
                    fw.WriteLine(restraint);
                fw.WriteLine();
            }
        }

        /// <summary>
        /// Returns an empty string when there is no load, a zero magnitude or an all-zero
        /// direction, so a zero vector is never normalized. Otherwise it picks one pile segment and
        /// one of its nodes, checks that the segment is active at s, and formats either a
        /// prescribed displacement or a force at that node.
        /// </summary>
        string write_pile_forepoles_point_force_or_displacement(List<IPFPElement> pfpi_elements, PFPData pfp_prop, Stage s)
        {
            string r = "";

            if (!pfp_prop.HasForceDisplacement || pfp_prop.ForceDisplacementValue == 0
                || (pfp_prop.ForceDisplacementVectorX == 0 && pfp_prop.ForceDisplacementVectorY == 0 && pfp_prop.ForceDisplacementVectorZ == 0))
                return r;

            //add force to start of pile for pile construction
            //add force to end of pile for pile extraction
            IPFPElement pileElement = pfpi_elements.First();
            // Head uses the first element of the branch, which must be a pile segment. If
            // placement is neither Head nor Tip, the first element is used as set above.
            if (pfp_prop.ForceDisplacementPlacement == ForcePlacementType.Head)
            {
                pileElement = pfpi_elements.First();
                if (!(pileElement is PFPElement))
                    return r;
            }
            else if (pfp_prop.ForceDisplacementPlacement == ForcePlacementType.Tip)
            {
                // Tip takes the segment just before the first non-pile element, or the last
                // element if all are pile segments. Example: [P, P, I] picks index 1. If the first
                // element is not a pile segment, Math.Max keeps index 0, which is then rejected
                // below.
                for (int i = 0; i < pfpi_elements.Count(); i++)
                {
                    IPFPElement pfpElement = pfpi_elements[i];
                    if (!(pfpElement is PFPElement))
                    {
                        pileElement = pfpi_elements[Math.Max(i - 1, 0)];
                        break;
                    }
                    else if (i == (pfpi_elements.Count() - 1))
                    {
                        pileElement = pfpi_elements[i];
                        break;
                    }
                }
            }

            if (!(pileElement is PFPElement))
                return r;

            PFPElement pfpElem = pileElement as PFPElement;
            var install_stage = pfpElem.install_stage;
            var remove_stage = pfpElem.remove_stage;
            // Head loads go on the segment's first node and tip loads on its second node.
            var nID = pfp_prop.ForceDisplacementPlacement == ForcePlacementType.Head ? pfpElem.nIDs[0] : pfpElem.nIDs[1];

            if (project.lessThan(s, install_stage) || project.lessThan(remove_stage, s))
                return r;

            switch (pfp_prop.ForceDisplacementType)
            {
                case ForceType.Displacement:
                    {
                        // At the segment's removal stage the node's displacement is released in
                        // all three directions.
                        if (s == remove_stage)
                            r += "n: " + (nID + 1) + " ux: free uy: free uz: free";
                        else
                        {
                            var direction = new devDept.Geometry.Vector3D(pfp_prop.ForceDisplacementVectorX, pfp_prop.ForceDisplacementVectorY, pfp_prop.ForceDisplacementVectorZ);
                            direction.Normalize();

                            // When no stage factor is found for this stage, no restraint line is
                            // produced.
                            var (found, stage_factor) = pfp_prop.getChangeInForceDispStageFactor(s, install_stage, remove_stage);

                            if (!found)
                                return r;

                            // The prescribed displacement is the unit direction times the
                            // stage-specific displacement value; stage_factor is not applied here.
                            devDept.Geometry.Vector3D displacement = direction * pfp_prop.ForceDisplacementValueAtStage(s);
                            r += "n: " + (nID + 1) + " ux: " + displacement.X + " uy: " + displacement.Y + " uz: " + displacement.Z;
                        }
                        break;
                    }
                case ForceType.Force:
                    {
                        var direction = new devDept.Geometry.Vector3D(pfp_prop.ForceDisplacementVectorX, pfp_prop.ForceDisplacementVectorY, pfp_prop.ForceDisplacementVectorZ);
                        direction.Normalize();

                        var (found, stage_factor) = pfp_prop.getChangeInForceDispStageFactor(s, install_stage, remove_stage);

                        if (!found)
                            return r;

                        // The force is the unit direction times the base value, scaled by the
                        // factor returned for this stage.
                        devDept.Geometry.Vector3D force = direction * pfp_prop.ForceDisplacementValue * stage_factor;
                        r += "n: " + (nID + 1) + " fx: " + force.X + " fy: " + force.Y + " fz: " + force.Z;
                        break;
                    }
            }

            return r;
        }

		/// <summary>
		/// Builds one beam element line and returns it with the node IDs and locations it uses. The
		/// material index is the beam's position in usedBeams, unless the plastic study region maps
		/// the element to a different material ID.
		/// </summary>
		private Tuple<string, List<Tuple<int, devDept.Geometry.Point3D>>> write_add_beam_element(Stage s, BeamElement b, BeamData beam_prop, BeamApplicationProperties beam_app_prop)
		{
			var addedNodes = new List<Tuple<int, devDept.Geometry.Point3D>>();
			string elem_data = "";

			int mat_id = usedBeams.IndexOf(beam_prop);

			int plastic_mat_id;
			bool useMappedBMat = _PlasticStudyRegion.UseElasticBeamData(beam_prop, b.nodes, out plastic_mat_id);
			if (useMappedBMat)
			{
				mat_id = plastic_mat_id;
			}

			// LinearProfile beams report all their nodes back to the caller. The type name embeds
			// the node count, e.g. 3 nodes gives BEAM_SS_3D_L3_D_E.
			if (b.type == BeamElement.BeamElementType.LinearProfile)
			{
				for (int i = 0; i < b.nIDs.Count(); i++)
				{
					int nID = b.nIDs[i];
					devDept.Geometry.Point3D nLoc = b.nodes[i];
					addedNodes.Add(new Tuple<int, devDept.Geometry.Point3D>(nID, nLoc));
				}

				elem_data += (b.eID + 1).ToString() + " ";
				elem_data += "type: BEAM_SS_3D_L" + b.nIDs.Count().ToString() + "_D_E ";

				//write node ids
				elem_data += "nodes: [";
				for (int i = 0; i < b.nIDs.Count; i++)
				{
					elem_data += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count - 1 ? "," : "");
				}
				elem_data += "] ";

				// Material labels are one-based, so index 0 in usedBeams becomes beam1.
				elem_data += "material: beam" + (mat_id + 1).ToString() + " ";

				// The formulation and the y vector are written only for threeDLinearElasticY
				// beams.
				if (beam_prop.BeamType == BeamType.threeDLinearElasticY)
				{
					elem_data += "formulation: ";
					switch (beam_prop.ElementFormulation)
					{
						case BeamElementFormulation.Bernoulli: elem_data += "Ber"; break;
						case BeamElementFormulation.Timoshenko: elem_data += "Tim"; break;
					}
				}

				if (beam_prop.BeamType == BeamType.threeDLinearElasticY)
				{
					// The minor-axis direction is computed from the first two nodes and the
					// element normal.
					devDept.Geometry.Vector3D inputVector = beam_app_prop.getBeamMinAxisDirection(b.nodes[0], b.nodes[1], b.normal);
					elem_data += " y_Vector: ";
					elem_data += inputVector.X.ToString() + " " + inputVector.Y.ToString() + " " + inputVector.Z.ToString();
				}
			}
			else if (b.type == BeamElement.BeamElementType.Individual)
			{
				// Individual beams use the pile material prefix and always write a y vector. They
				// add nothing to addedNodes, so their returned node list is empty.
				elem_data += (b.eID + 1).ToString() + " ";

				elem_data += "type: individual ";
				elem_data += "material: pile" + (mat_id + 1).ToString() + " ";
				elem_data += "nNodes: " + b.nIDs.Count().ToString() + " ";

				//write node ids
				elem_data += "nodes: [";
				for (int i = 0; i < b.nIDs.Count; i++)
				{
					elem_data += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count - 1 ? "," : "");
				}
				elem_data += "] ";

				devDept.Geometry.Vector3D inputVector = beam_app_prop.getBeamMinAxisDirection(b.nodes[0], b.nodes[1], b.normal);
				elem_data += "y_Vector: ";
				elem_data += inputVector.X.ToString() + " " + inputVector.Y.ToString() + " " + inputVector.Z.ToString();

			}
			return new Tuple<string, List<Tuple<int, devDept.Geometry.Point3D>>>(elem_data, addedNodes);
		}

		/// <summary>
		/// Writes beam elements installed at stage s and deletes those removed at s. It follows the
		/// pile routine's ID scheme, but reads only branch 0 and writes one add block and one
		/// delete block after all beam nodes.
		/// </summary>
		private void write_beams(Stage s)
		{
			if (beam_elements == null || !beam_elements.Any())
				return;

			var stagedproject = (RFC.StagedProject)project;
			var beam_geom_nodes = project.RS3ModelGraph.getLeaves(false).OfType<BeamGeometryNode>().ToList();
			SortedDictionary<int, devDept.Geometry.Point3D> node_data = new SortedDictionary<int, devDept.Geometry.Point3D>();
			List<string> element_data = new List<string>();
			List<string> removed_elem_data = new List<string>();

			foreach (BeamGeometryNode beam_node in beam_geom_nodes)
			{
				Stage install_stage = (beam_node.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
				Stage remove_stage = (beam_node.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
				if (stagedproject.lessThan(s, install_stage) || stagedproject.lessThan(remove_stage, s))
					continue;

				// Geometry nodes that have no meshed beam elements are skipped.
				if (!beam_elements.ContainsKey(beam_node.UID))
					continue;

				
				ILookup<int, BeamElement> _beam_elements = beam_elements[beam_node.UID];
				BeamData beam_prop = ((beam_node.ParentOperation as BeamOperationNode).AppliedProperty as BeamData);
				// Only the group for key 0 of the lookup is read.
				int num_branches = 1;

				for (int branch_number = 0; branch_number < num_branches; branch_number++)
				{
					var elems = _beam_elements[branch_number].ToList();
					foreach (var beam_elem in elems)
					{
						if (beam_elem.install_stage.Equals(s))
						{
							// Beams share the same eID counter as pile elements.
							beam_elem.eID = eID;
							eID++;

							// Only Individual beams get their node IDs renumbered here.
							// LinearProfile beams keep the nIDs they already hold.
							if (beam_elem.type == BeamElement.BeamElementType.Individual)
							{
								beam_elem.nIDs.Clear();
								for(int i = 0; i < beam_elem.nodes.Count(); i++)
								{
									int nID_elem = -1;
									// As with piles, each later segment's first node reuses node 1
									// of the segment before it, so consecutive segments join.
									if(beam_elem == elems.First() || i != 0)
									{
										nID_elem = this.nID;
										this.nID++;
									}
									else
									{
										int pfpindex = elems.IndexOf(beam_elem);
										nID_elem = elems[pfpindex-1].nIDs[1];
									}
									beam_elem.nIDs.Add(nID_elem);
								}
							}

							var (elementData, addedNodes) = write_add_beam_element(s, beam_elem, beam_prop, beam_node.BeamAppProps);
							element_data.Add(elementData);

							foreach (var node_n_loc in addedNodes)
							{
								if (!node_data.ContainsKey(node_n_loc.Item1))
								{
									node_data.Add(node_n_loc.Item1, node_n_loc.Item2);
								}
							}
						}
					}
				}


				// eIDs stored when each beam was installed are collected here for the delete
				// block.
				var remRange = new List<int>();
				for (int branch_number = 0; branch_number < num_branches; branch_number++)
				{
					var elems = _beam_elements[branch_number].ToList();
					foreach (var beam_elem in elems)
					{
						if (beam_elem.remove_stage.Equals(s))
						{
							remRange.Add(beam_elem.eID);
						}
					}
				}

				if (remRange.Any())
				{
					var removeData = write_remove_elements(remRange);
					removed_elem_data.Add(removeData);
				}

			}

			// Unlike pile elements, each beam line is written with WriteLine, because the beam
			// strings carry no trailing newline.
			if (element_data.Any())
			{
				fw.WriteLine("add elements:");
				foreach (string elem_str in element_data)
					fw.WriteLine(elem_str);
				fw.WriteLine();
			}

			if (removed_elem_data.Any())
			{
				fw.WriteLine("delete elements:");
				foreach (string rem_elem_str in removed_elem_data)
					fw.WriteLine(rem_elem_str);
				fw.WriteLine();
			}
		}

        private string gwbc_res_removed_to_string()
        {
            // A removed reservoir condition is always written as a free pressure.
            return "p: free";
        }

        /// <summary>
        /// Maps a groundwater BC type to its nodal token. Most types give a fixed or single-value
        /// string. UnknownBC writes a seepage flag and a flow increment, and TransientNodal writes
        /// a one-based index into _transient_props.
        /// </summary>
        private string gwbc_nodal_to_string(Stage s, GWBCData dbc, bool is_install, bool is_remove)
        {
            string data = "";
            int utype = 1;

            double dbc_val = dbc.getValueAtStage(s);
            switch (dbc.type)
            {
                case GWBCType.Free: { data = "p: free"; break; }
                case GWBCType.ConstantVelocity: { data = "u: " + dbc_val; break; }
                case GWBCType.ConstantHead: { data = "ph: " + dbc_val; break; }
                case GWBCType.ConstantDischarge: { data = "th: " + dbc_val; break; }
                case GWBCType.ConstantPressure: { data = "p: " + dbc_val; break; }
                case GWBCType.ResBackup: { data = "p: unknown"; break; }
                case GWBCType.ResRemoved: { data = "p: unknown"; break; }
                case GWBCType.UnknownBC:
                    bool is_seepage = ((GWBCData.BasicPreference)dbc.NodalFlowRate).is_seepage;
                    data += "unknownBC: ";
                    // The seepage flag is written as 1 or 0.
                    if (is_seepage) data += 1; else data += 0;
                    double q_val;
                    // Flow is written as a change per stage. Install writes the current value.
                    // Removal writes the negative of the previous stage's value, e.g. previous 5
                    // gives q: -5. Any other stage writes current minus previous, e.g. 3 then 5
                    // gives q: 2.
                    if (is_install)
                    {
                        q_val = dbc_val;
                        data += "  q: " + q_val;
                    }
                    else if (is_remove)
                    {
                        double prev_val = dbc.getValueAtStage((project as StagedProject).previous(s));
                        q_val = -prev_val;
                        data += "  q: " + q_val;
                    }
                    else
                    {
                        double curr_val = dbc_val;
                        double prev_val = dbc.getValueAtStage((project as StagedProject).previous(s));
                        q_val = curr_val - prev_val;
                        data += "  q: " + q_val;
                    }
                    break;
                case GWBCType.FixedPWP_Node: { data = "p: unknown"; break; }
                case GWBCType.PWP_Boundary: { data = "p: unknown"; break; }
                case GWBCType.TransientNodal: {

                        // The matching property is found by ID, and its list position plus one
                        // becomes the user ID.
                        GWBCData gbc = _transient_props.Find(i => i.ID == dbc.ID);
                        utype = _transient_props.IndexOf(gbc) + 1;
                        data = "";

                        if (gbc.is_nodal_flow)
                        {
                            // A nodal-flow transient condition yields an empty string at removal.
                            if (is_remove)
                                return "";

                            bool is_seepage2 = ((GWBCData.BasicPreference)dbc.NodalFlowRate).is_seepage;
                            data += "unknownBC: ";
                            if (is_seepage2) data += 1; else data += 0;
                            data += "  ";
                        }

                        data += "userID: " + utype;
                        break;
                    }
            }
            return data;
        }

        /// <summary>
        /// Builds one flux line listing node count and one-based node IDs. It returns null for a
        /// missing condition, node list or direction, or for an empty node list.
        /// </summary>
        private string gwbc_flux_to_string(GWBCData dbc, List<int> node_ids, devDept.Geometry.Vector3D direction, double magnitude)
        {
            // Formats a vector as the qx/qy/qz fields of a flux line.
            System.Func<devDept.Geometry.Vector3D, string> vector_to_string = (v) => { return string.Format(" qx: {0} qy: {1} qz: {2}", v.X, v.Y, v.Z); };

            if (null == dbc || null == node_ids || !node_ids.Any() || direction == null)
            {
                return null;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(string.Format("numnodes: {0} n: ", node_ids.Count));
            sb.Append(string.Join(" ", node_ids.Select(node => node + 1)));

            switch (dbc.type)
            {
                // Pore-pressure types write UnknownBC 0 and the direction scaled by magnitude.
                case GWBCType.FixedPWP_Node:
                case GWBCType.PWP_Boundary:
                    {
                        sb.Append(" UnknownBC: 0");
                        sb.Append(vector_to_string(direction * magnitude));
                        break;
                    }
                // Transient fluxes write a one-based index among the GWBCData entries of
                // _transient_props and the unscaled direction. They return null when the list is
                // empty or has no matching ID.
                case GWBCType.TransientNodal:
                    {
                        if (null == _transient_props || !_transient_props.Any())
                        {
                            return null;
                        }

                        int index_in_list = -1;
                        int i = 0;
                        foreach (var prop in _transient_props.OfType<GWBCData>())
                        {
                            if (prop.ID == dbc.ID)
                            {
                                index_in_list = i;
                                break;
                            }
                            i++;
                        }
                        if (index_in_list == -1)
                        {
                            return null;
                        }

                        sb.Append(string.Format(" userID: {0}", index_in_list + 1));
                        sb.Append(vector_to_string(direction));
                        break;
                    }
                // Any other type writes only the node header.
                default:
                    {
                        break;
                    }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Runs the unknown-BC plane writer, then the line writer, each in the order remove,
        /// update, write new. _eid is passed by reference so new elements can advance that counter.
        /// </summary>
        void write_unknown_bc(Stage s, Dictionary<int, ElementBase> updated_ses, StagedJointTracker sjt)
        {
            if (null != _unknown_bc_plane_writer)
            {
                _unknown_bc_plane_writer.RemoveElements(this.fw, s, updated_ses);
                _unknown_bc_plane_writer.UpdateElements(this.fw, s, updated_ses);
                _unknown_bc_plane_writer.WriteNewElements(this.fw, s, updated_ses, sjt, ref _eid);
            }

            if (null != _unknown_bc_line_writer)
            {
                _unknown_bc_line_writer.RemoveElements(this.fw, s, updated_ses);
                _unknown_bc_line_writer.UpdateElements(this.fw, s, updated_ses);
                _unknown_bc_line_writer.WriteNewElements(this.fw, s, updated_ses, sjt, ref _eid);
            }
        }
    }
}
