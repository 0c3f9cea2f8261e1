/*
 * Writes the bolt and forepole/pile sections of one stage of a compute file through fw.
 * write_bolts assigns element and node IDs to bolt elements installed at stage s by advancing the
 * class-level eID and nID counters, buffers their node, element and deletion lines, and then
 * writes them in that order. The grout method moves resin grout interface elements to a grout
 * material at their grout stage. The pretension and pullout methods write node force lines using
 * the nIDs that write_bolts assigns at install time. write_add_pfp_element formats one
 * forepole/pile element line and returns it together with its node list.
 */
using System;
using System.Collections.Generic;
using RFC;
using devDept.Geometry;
using devDept.Eyeshot;
using System.Linq;

namespace RS3
{
	public partial class ComputeFileWriter
	{
		/// <summary>
		/// Output order within the stage is fixed: nodes first, then bolt element lines grouped
		/// under type headers, then deletions. All three are buffered across every geometry node so
		/// that each section header is written only once.
		/// </summary>
		private void write_bolts(Stage s, IList<BoltGeometryNode> bgns)
		{
			// Keyed and sorted by node ID, so nodes are written in ascending ID order. A node
			// shared by two elements is kept only once, and the first point seen for that ID wins.
			var addNodes = new SortedDictionary<int, Point3D>();
			var addBolts = new List<string>();
			var deleteBolts = new List<string>();
			// Holds the type of the last header written. A new header is emitted whenever a bolt
			// of a different type follows.
			var boltType = BoltType.NONE;

			foreach (var bgn in bgns)
			{
				ILookup<int, IBoltElement> boltLookup;
				// Geometry nodes with no entry in bolt_elements, or whose operation has no
				// RS3BoltData, are skipped and write nothing.
				if (bolt_elements.TryGetValue(bgn.UID, out boltLookup))
				{
					var bolt_prop = ((bgn.ParentOperation as BoltOperationNode)?.AppliedProperty as RS3BoltData);
					if (bolt_prop != null)
					{
						// idx selects both the start location and the lookup group, so each group
						// holds the elements along one bolt line.
						for (int idx = 0; idx < bgn.StartLocations.Count; idx++)
						{

							var bolt_elements2 = boltLookup[idx]?.Where(b => b != null);
							var bolt_elements3 = bolt_elements2?.ToList();

							if (bolt_elements3 != null)
							{
								// i counts the elements written on this line at this stage. Only i
								// == 0 gets a fresh start node.
								int i = 0;
								IBoltElement prevBolt = null;
								foreach (var bolt_element in bolt_elements3)
								{
									// include bolt element if it is staged to be installed at this stage
									var s0 = bolt_element.install_stage;
									if (s0 != null && s0.Equals(s))
									{
										// add element and increment eID
										if (bolt_element != null)
										{
											// The ID is assigned before the line is formatted, so
											// write_add_bolt_element sees the new eID. Later
											// removal stages look up this stored eID.
											bolt_element.eID = eID;
											eID++;
										}
										// Resin grout cable crossings take a second element ID
										// right after their own. For example, with eID 10 the
										// element gets 10, jeID gets 11, and the counter ends at
										// 12.
										if (bolt_element is BoltCrossingElement && (bolt_element as BoltCrossingElement).type == BoltCrossingElement.BoltCrossingType.RESIN_GROUT_BOLT_CABLE)
										{
											(bolt_element as BoltCrossingElement).jeID = eID;
											eID++;
										}
										if (bolt_element is RFC.BoltElement && bolt_element.nodes != null && bolt_element.nIDs != null)
										{
											// nIDs is cleared before new node IDs are added, so
											// node IDs from any earlier assignment are replaced
											// rather than appended to.
											bolt_element.nIDs.Clear();
											for (int j = 0; j < bolt_element.nodes.Count; j++)
											{
												int nID_for_this_bolt_node = -1;
												// With nID at 20 and two nodes per element, the
												// first element gets [20,21], the second [21,22] and
												// the third [22,23].
												if (i == 0 || j != 0)
												{
													nID_for_this_bolt_node = nID;
													nID++;
												}
												else
												{
													// Consecutive bolt elements on one line share a
													// node: every element after the first reuses the
													// second node ID of the element before it, so only
													// the first element allocates a fresh start node.
													// This needs the previous element's nIDs to hold at
													// least two entries.
													nID_for_this_bolt_node = prevBolt.nIDs[1];
												}
												bolt_element.nIDs.Add(nID_for_this_bolt_node);
											}
										}
										// The extra resin grout node takes the ID after the
										// element's own nodes have been numbered.
										if (bolt_element is BoltCrossingElement && (bolt_element as BoltCrossingElement).type == BoltCrossingElement.BoltCrossingType.RESIN_GROUT_BOLT_CABLE)
										{
											(bolt_element as BoltCrossingElement).jnID = nID;
											nID++;
										}

										// returns the bolt line and its nodes
										var parts = write_add_bolt_element(bolt_element, bolt_prop, s, bgn.StartLocations[idx], bgn.GetDirection(idx));
										// The counters are not rolled back when nothing is
										// returned, so element and node IDs may have gaps.
										if (parts != null)
										{
											string addBolt = parts.Item1;
											List<Tuple<int, Point3D>> nodes = parts.Item2;
											if (addBolt != null && nodes != null)
											{
												// For example, with resin grout bolts followed by
												// swellex bolts, a blank line and a swellex header
												// go in before the first swellex line. If the first
												// bolt's type equals the initial NONE, the else
												// branch still writes a header because addBolts is
												// empty.
												if (boltType != bolt_prop.BoltType)
												{
													boltType = bolt_prop.BoltType;
													addBolts.Add(Environment.NewLine); //add blank space
													addBolts.Add(write_bolt_type_header(boltType));
												}
												else if (!addBolts.Any())  //include bolt type header for very first bolt
												{
													addBolts.Add(write_bolt_type_header(boltType));
												}
												addBolts.Add(addBolt);
												foreach (var node in nodes)
												{
													// The null checks and the ContainsKey check keep a
													// node ID that was already added from throwing on a
													// duplicate key.
													if (node != null && node.Item2 != null && !addNodes.ContainsKey(node.Item1))
													{
														addNodes.Add(node.Item1, node.Item2);
													}
												}
												// prevBolt and i advance only when an element was
												// written, so the shared-node lookup above refers to the
												// last element added at this stage on this line.
												prevBolt = bolt_element;
												i++;
											}
										}
									}
								}
							}
						}

						// Removal runs as a separate pass after installation. An element whose
						// install and remove stages are both s therefore gets its eID first and is
						// then listed for deletion in the same stage.
						var removeElemIDs = new List<int>();

						for (int idx = 0; idx < bgn.StartLocations.Count; idx++)
						{
							var bolt_elements2 = boltLookup[idx]?.Where(b_element => b_element != null);
							var bolt_elements3 = bolt_elements2?.ToList();

							if (bolt_elements3 != null)
							{
								foreach (var bolt_element in bolt_elements3)
								{
									var s0 = bolt_element.remove_stage;
									if (s0 != null && s0.Equals(s))
									{
										removeElemIDs.Add(bolt_element.eID);
										// A removed resin grout cable crossing also deletes its
										// extra element jeID.
										if (bolt_element is BoltCrossingElement && (bolt_element as BoltCrossingElement).type == BoltCrossingElement.BoltCrossingType.RESIN_GROUT_BOLT_CABLE)
										{
											removeElemIDs.Add((bolt_element as BoltCrossingElement).jeID);
										}
									}

								}
							}

						}
						// Produces at most one deletion line per geometry node, holding all the
						// IDs that node removes at this stage.
						if (removeElemIDs.Any())
						{
							var removeBolt = write_remove_elements(removeElemIDs);
							deleteBolts.Add(removeBolt);
						}
					}
				}
			}

			// write
			if (addNodes.Any())
			{
				// Node IDs are held zero-based, and write_add_node formats each one.
				fw.WriteLine("add nodes:");
				foreach (var item in addNodes)
				{
					fw.Write(write_add_node(item.Key, item.Value));
				}
				fw.WriteLine();
			}
			if (addBolts.Any())
			{
				foreach (var item in addBolts)
				{
					fw.Write(item);
				}
				fw.WriteLine();
			}
			if (deleteBolts.Any())
			{
				fw.WriteLine("delete elements:");
				foreach (var item in deleteBolts)
				{
					fw.WriteLine(item);
				}
				fw.WriteLine();
			}
		}

		// bolt grout
		private void write_bolt_staged_grout_material(Stage s, IList<BoltGeometryNode> bgns)
		{

			// Maps a grout material name to the IDs of the interface elements switched to it at
			// this stage.
			Dictionary<string, List<int>> elementStringMaterialMap = new Dictionary<string, List<int>>();
			foreach (var bgn in bgns)
			{
				var bolt_prop = ((bgn.ParentOperation as BoltOperationNode)?.AppliedProperty as RS3BoltData);
				ILookup<int, IBoltElement> boltLookup;
				if (bolt_prop != null && bolt_elements.TryGetValue(bgn.UID, out boltLookup))
				{
					// Becomes -1 when usedBolts is null or does not contain this property. The
					// lookup at the grout check then decides whether a grout material exists.
					var bolt_matIdx = usedBolts == null ? -1 : usedBolts.IndexOf(bolt_prop);

					for (int idx = 0; idx < bgn.StartLocations.Count; idx++)
					{
						var bolt_elements2 = boltLookup[idx]?.Where(b => b is BoltInterfaceElement);
						var bolt_elements3 = bolt_elements2?.ToList();

						if (bolt_elements3 != null)
						{
							foreach (var bolt_element in bolt_elements3)
							{
								var bolt_interface_element = bolt_element as BoltInterfaceElement;
								// Interface elements are changed only at their grout stage, and
								// only when that stage is not their install stage. An element
								// grouted in the stage it is installed gets no change line.
								if (bolt_interface_element.install_stage != null &&
									bolt_interface_element.install_grout_stage != null &&
									!bolt_interface_element.install_stage.Equals(s))
								{
									//use resin grout at the grout stage when it differs from the install stage of the bolt elements
									if (bolt_prop.BoltType == BoltType.CABLE_BOLT_RESIN_GROUT && bolt_interface_element.install_grout_stage.Equals(s) && usedBoltMatIdx_to_usedBoltInterfaceIdx.TryGetValue(bolt_matIdx, out int groutIdx))
									{
										// The material name is one-based, so groutIdx 0 gives
										// "bolS1".
										string matBoltName = "bolS" + (groutIdx + 1).ToString();
										if (elementStringMaterialMap.ContainsKey(matBoltName))
										{
											elementStringMaterialMap[matBoltName].Add(bolt_interface_element.eID);
										}
										else
										{
											elementStringMaterialMap.Add(matBoltName, new List<int>() { bolt_interface_element.eID });
										}
									}
								}
							}
						}
					}
				}
			}
			// write
			if (elementStringMaterialMap.Any())
			{
				fw.WriteLine("change element material:");
				foreach (var item in elementStringMaterialMap)
				{
					string matStringName = item.Key;
					List<int> elementIDs = item.Value;

					string element_nameIDsSection = "";
					for (int i = 0; i < elementIDs.Count; i++)
					{
						// IDs are written one-based and comma-joined. Element IDs 4 and 7 under
						// bolS1 give "e: 5,8 material: bolS1".
						element_nameIDsSection += (elementIDs[i] + 1).ToString() + (i < elementIDs.Count - 1 ? "," : "");
					}

					fw.WriteLine("e: " + element_nameIDsSection + " material: " + matStringName);
				}
				fw.WriteLine();
			}
		}

		/// <summary>
		/// Writes pretension only for SWELLEX and CABLE_BOLT_RESIN_GROUT bolts. The continue
		/// statements in the switch skip the whole geometry node for other types.
		/// </summary>
		private void write_bolt_staged_pretension_forces(Stage s, IList<BoltGeometryNode> bgns)
		{
			var addForces = new List<string>();
			//only add node forces at the install_stage or remove_stage of the bolt elements
			foreach (var bgn in bgns)
			{
				var bolt_prop = ((bgn.ParentOperation as BoltOperationNode)?.AppliedProperty as RS3BoltData);
				if (bolt_prop != null && bolt_elements.TryGetValue(bgn.UID, out var boltLookup))
				{
					double forceMag = 0.0;
					switch (bolt_prop.BoltType)
					{
						case BoltType.NONE:
							continue;
						case BoltType.FULLY_BONDED:
							continue;
						case BoltType.CABLE_BOLT_PLAIN:
							continue;
						case BoltType.SWELLEX:
							forceMag = (bolt_prop.BoltTypeProps as SwellexBolt).PreTensioningForce;
							break;
						case BoltType.CABLE_BOLT_RESIN_GROUT:
							forceMag = (bolt_prop.BoltTypeProps as TieBackBolt).PreTensioningForce;
							break;
					}
					// A force smaller in magnitude than this tolerance counts as zero, and no line
					// is written for any location of this bolt.
					if (Math.Abs(forceMag) >= 1.490116119385e-08)
					{
						for (int idx = 0; idx < bgn.StartLocations.Count; idx++)
						{
							//only add the node at the bottom of the end of the bolt. This is the first node in the list
							var bolt_elements2 = boltLookup[idx]?.Where(b => !(b is BoltInterfaceElement));
							var bolt_elements3 = bolt_elements2?.ToList();
							if (bolt_elements3 == null || bolt_elements3.Count == 0) continue;
							// The force goes on the first node of the first non-interface element
							// of each line.
							var bolt_element = bolt_elements3.First();
							if (bolt_element?.nIDs == null || bolt_element.nIDs.Count == 0 || bolt_element.nodes == null || bolt_element.nodes.Count == 0) continue;
							string addForce = "";
							var startNid = bolt_element.nIDs.First();
							var endNid = bolt_element.nIDs.Last();
							var startNode = bolt_element.nodes.First();
							var endNode = bolt_element.nodes.Last();
							if (startNode == null || endNode == null) continue;
							// A pretension is applied at install and the same force is applied
							// reversed at removal, cancelling it.
							double forceSgn = 1.0;
							if (s == bolt_element.install_stage)
								forceSgn = 1.0;
							else if (s == bolt_element.remove_stage)
								forceSgn = -1.0;
							else
							{
								// The result of previous is not used. Both fractions are 1.0, so
								// forceSgn is 0 for any stage other than install or remove, and
								// that location is skipped.
								project.previous(s);
								double pastFraction = 1.0;
								double currentFraction = 1.0;
								forceSgn = pastFraction - currentFraction;
								if (Math.Abs(forceSgn) < 1.490116119385e-08)
								{
									// Skip only the current location.
									continue;
								}
							}
							// The force points from the element's first node to its last. With
							// start (0,0,0), end (0,0,2) and forceMag 100, install gives fx 0 fy 0
							// fz 100 and removal gives fz -100.
							var axis = new Vector3D(startNode, endNode);
							axis.Normalize();
							axis *= forceMag * forceSgn;
							// A crossing element with the same e_cxn is preferred for the
							// connected element lookup, falling back to the first element. The
							// resulting index is written one-based.
							var bolt_element1 = bolt_elements3.OfType<BoltCrossingElement>().FirstOrDefault(bce => bce.e_cxn == bolt_element.e_cxn);
							var connected_el_idx = get_connected_element(bolt_element1 ?? bolt_element) + 1;
							addForce += $"n: {startNid + 1} element: {connected_el_idx} fx: {axis.X} fy: {axis.Y} fz: {axis.Z}";
							addForces.Add(addForce);
						}
					}
				}
			}

			// write
			if (addForces.Any())
			{
				fw.WriteLine("pretension forces:");
				foreach (var item in addForces)
				{
					fw.WriteLine(item);
				}
				fw.WriteLine();
			}
		}
		// extra function for bolts
		private void write_bolt_staged_pullout_forces(Stage s, IList<BoltGeometryNode> bgns)
		{
			// Follows the same selection and sign rules as the pretension method. Unlike that
			// method, it writes only when IsPullOutForce is set, takes its magnitude from Force,
			// has no zero-magnitude check, and writes no element field.
			var addForces = new List<string>();
			//only add node forces at the install_stage or remove_stage of the bolt elements
			foreach (var bgn in bgns)
			{
				var bolt_prop = ((bgn.ParentOperation as BoltOperationNode)?.AppliedProperty as RS3BoltData);
				if (bolt_prop != null && bolt_elements.TryGetValue(bgn.UID, out var boltLookup))
				{
					//if pullout force 
					double forceMag = 0.0;
					// Unlike pretension, CABLE_BOLT_PLAIN takes part here when its pullout flag is
					// set.
					switch (bolt_prop.BoltType)
					{
						case BoltType.NONE:
							continue;
						case BoltType.FULLY_BONDED:
							continue;
						case BoltType.CABLE_BOLT_PLAIN:
							var pBolt = bolt_prop.BoltTypeProps as PlainStrandCableBolt;
							if (!pBolt.IsPullOutForce) { continue; }
							forceMag = pBolt.Force;
							break;
						case BoltType.SWELLEX:
							var sBolt = bolt_prop.BoltTypeProps as SwellexBolt;
							if (!sBolt.IsPullOutForce) { continue; }
							forceMag = sBolt.Force;
							break;
						case BoltType.CABLE_BOLT_RESIN_GROUT:
							var tBolt = bolt_prop.BoltTypeProps as TieBackBolt;
							if (!tBolt.IsPullOutForce) { continue; }
							forceMag = tBolt.Force;
							break;
					}

					for (int idx = 0; idx < bgn.StartLocations.Count(); idx++)
					{
						//only add the node at the bottom of the end of the bolt. This is the first node in the list
						var bolt_elements2 = boltLookup[idx]?.Where(b => !(b is BoltInterfaceElement));
						var bolt_elements3 = bolt_elements2?.ToList();
						if (bolt_elements3 == null || bolt_elements3.Count == 0) continue;
						var bolt_element = bolt_elements3.First();
						if (bolt_element?.nIDs == null || bolt_element.nIDs.Count == 0 || bolt_element.nodes == null || bolt_element.nodes.Count == 0) continue;
						string addForce = "";
						var startNid = bolt_element.nIDs.First();
						var endNid = bolt_element.nIDs.Last();
						var startNode = bolt_element.nodes.First();
						var endNode = bolt_element.nodes.Last();
						// The sign is +1 at install and -1 at removal, as in the pretension
						// method.
						double forceSgn = 1.0;
						if (s == bolt_element.install_stage)
							forceSgn = 1.0;
						else if (s == bolt_element.remove_stage)
							forceSgn = -1.0;
						else
						{
							project.previous(s);
							double pastFraction = 1.0;
							double currentFraction = 1.0;
							forceSgn = pastFraction - currentFraction;
							if (Math.Abs(forceSgn) < 1.490116119385e-08)
							{
								// Here continue skips only this location, as in the pretension
								// method.
								continue; // do nothing
							}
						}
						// The direction is reversed relative to pretension, from last node to
						// first. With start (0,0,0) and end (0,0,2), forceMag 50 at install gives
						// fz -50.
						var axis = new Vector3D(endNode, startNode);
						axis.Normalize();
						axis *= forceMag * forceSgn; //pullout from end of bolt
						addForce += "n: " + (startNid + 1).ToString();
						addForce += " fx: " + axis.X.ToString() + " fy: " + axis.Y.ToString() + " fz: " + axis.Z.ToString();
						addForces.Add(addForce);
					}
				}
			}

			// write
			if (addForces.Any())
			{
				fw.WriteLine("forces:");
				foreach (var item in addForces)
				{
					fw.WriteLine(item);
				}
				fw.WriteLine();
			}
		}

		/// <summary>
		/// Formats one element line by its runtime type. Only PFPElement fills the returned node
		/// list, and any other type returns an empty string with no nodes. All IDs are written
		/// one-based.
		/// </summary>
		private Tuple<string, List<Tuple<int, Point3D>>> write_add_pfp_element(Stage s, IPFPElement p, PFPData pfp_prop, PFPApplicationProperties pfp_app_prop, Point3D pfpHeadLocation, Point3D pfpEndLocation, bool isEndBearingSpring)
		{
			var nodes = new List<Tuple<int, Point3D>>();
			var addPFP = "";

			if (p is PFPElement)
			{
				for (int idx = 0; idx < p.nIDs.Count(); idx++)
				{
					var NID = p.nIDs[idx];
					var node = p.nodes[idx];
					nodes.Add(new Tuple<int, Point3D>(NID, node));
				}
				addPFP += (p.eID + 1).ToString() + " ";
				// The node count is part of the type name, so three node IDs give
				// BEAM_SS_3D_L3_D_E.
				addPFP += "type: BEAM_SS_3D_L" + p.nIDs.Count().ToString() + "_D_E ";
				addPFP += "nodes: [";
				for (int i = 0; i < p.nIDs.Count; i++)
				{
					addPFP += (p.nIDs[i] + 1).ToString() + (i < p.nIDs.Count - 1 ? "," : "");
				}
				addPFP += "] ";

				// The index from usedBeams is replaced when the plastic study region supplies its
				// own beam index, and the flag records that this happened.
				int idx1 = usedBeams.IndexOf(pfp_prop.BeamMaterial);
				if (_PlasticStudyRegion.UseElasticBeamData(pfp_prop.BeamMaterial, p.nodes, out var idx2))
				{
					idx1 = idx2;
					if (!_PlasticStudyRegionUsed)
					{
						_PlasticStudyRegionUsed = true; //switch from elastic to plastic dependent region
					}
				}
				addPFP += "material: beam" + (idx1 + 1).ToString() + " ";

				// Only ELEMENT_2D beams get a formulation and a y vector. A formulation value
				// other than the two cases leaves "formulation: " with no value.
				if (pfp_prop.BeamMaterial.BeamType == BeamType.ELEMENT_2D)
				{
					addPFP += "formulation: ";
					switch (pfp_prop.BeamMaterial.ElementFormulation)
					{
						case BeamElementFormulation.ELEMENT_2D_BERNOULLI:
							addPFP += "Ber";
							break;
						case BeamElementFormulation.ELEMENT_2D_TIMOSHENKO:
							addPFP += "Tim";
							break;
					}
					var yVector = pfp_app_prop.getBeamMinAxisDirection(pfpHeadLocation, pfpEndLocation, null);
					addPFP += " y_Vector: ";
					addPFP += yVector.X.ToString() + " " + yVector.Y.ToString() + " " + yVector.Z.ToString();
				}
				addPFP += Environment.NewLine;
			}
			else if (p is PFPInterfaceElement)
			{
				if ((p as PFPInterfaceElement).type == PFPInterfaceElement.PFPInterfaceType.INDIVIDUAL)
				{
					int idx1 = -1;
					// Individual interfaces use the first pile ID registered for the property.
					idx1 = usedForepolePileIDs[pfp_prop].First();
					addPFP += (p.eID + 1).ToString() + " ";
					addPFP += "type: individual ";
					addPFP += "material: pile" + (idx1 + 1).ToString() + " ";
					addPFP += "e: " + (p.e_cxn.First() + 1).ToString() + " ";
					addPFP += "nNodes: " + p.nIDs.Count.ToString() + " ";
					addPFP += "nodes: [";
					for (int i = 0; i < p.nIDs.Count; i++)
					{
						addPFP += (p.nIDs[i] + 1).ToString() + (i < p.nIDs.Count - 1 ? "," : "");
					}
					addPFP += "] ";
					var startNode = pfpHeadLocation;
					var endNode = pfpEndLocation;
					double tmax = get_pfp_element_traction(s, p, pfp_prop, startNode, endNode, isEndBearingSpring);
					addPFP += "Tmax: " + tmax.ToString() + " ";
					addPFP += "iGroup: 1 ";
					var yVector = pfp_app_prop.getBeamMinAxisDirection(pfpHeadLocation, pfpEndLocation, null);
					addPFP += "y_Vector: ";
					addPFP += yVector.X.ToString() + " " + yVector.Y.ToString() + " " + yVector.Z.ToString();
					addPFP += Environment.NewLine;
				}
				else
				{
					int idx1 = -1;
					if (usedForepolePileIDs.ContainsKey(pfp_prop))
					{
						// Springs use pile ID 0 for the shaft and 1 for the end-bearing spring. If
						// the property is not in usedForepolePileIDs, idx1 stays -1 and the line
						// reads "material: pile0".
						idx1 = !isEndBearingSpring ? usedForepolePileIDs[pfp_prop][0] : usedForepolePileIDs[pfp_prop][1];
					}
					addPFP += (p.eID + 1).ToString() + " ";
					addPFP += "type: spring ";
					addPFP += "material: pile" + (idx1 + 1).ToString() + " ";
					addPFP += "e: " + (p.e_cxn.First() + 1).ToString() + " ";
					addPFP += "nodes: " + (p.nIDs.First() + 1).ToString() + " ";
					// The spring axis is the unit vector from head to end location.
					var axis = new Vector3D(pfpHeadLocation, pfpEndLocation);
					axis.Normalize();
					addPFP += "x: " + axis.X.ToString() + " " + axis.Y.ToString() + " " + axis.Z.ToString() + " ";
					addPFP += "length: " + (p as PFPInterfaceElement).length.ToString() + " ";
					var startNode = pfpHeadLocation;
					var endNode = pfpEndLocation;
					double tmax = get_pfp_element_traction(s, p, pfp_prop, startNode, endNode, isEndBearingSpring);
					addPFP += "Tmax: " + tmax.ToString() + " ";
					addPFP += "iGroup: 1 ";
					addPFP += Environment.NewLine;
				}
			}
			else if (p is PFPConnectionElement)
			{
				int idx1 = -1;
				idx1 = usedForepolePileIDs[pfp_prop].First();
				addPFP += (p.eID + 1).ToString() + " ";
				addPFP += "type: " + (pfp_prop.Connection == ConnectionType.HINGED ? "hinge" : "rigid") + " ";
				addPFP += "material: pile" + (idx1 + 1).ToString() + " ";
				// A liner element number above zero is used for the connected element. Otherwise
				// the first e_cxn entry is written.
				var idx3 = femsh.SupportElements.GetLinerElementNumber((p as PFPConnectionElement).face_cnx, (p as PFPConnectionElement).linerlayer_or_interface_guid);
				if (idx3 > 0) { addPFP += "e: " + (idx3 + 1).ToString() + " "; }
				else { addPFP += "e: " + (p.e_cxn.First() + 1).ToString() + " "; }
				addPFP += "nodes: " + (p.nIDs.First() + 1).ToString() + " ";
				// The fixity value follows the connection type: 0 for hinged and 1 for rigid.
				addPFP += "fixity: " + (pfp_prop.Connection == ConnectionType.HINGED ? "0" : "1") + " ";
				addPFP += Environment.NewLine;
			}
			return new Tuple<string, List<Tuple<int, Point3D>>>(addPFP, nodes);

		}
	}
}
