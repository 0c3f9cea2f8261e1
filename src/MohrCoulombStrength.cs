/*
 * Holds the Mohr-Coulomb strength inputs of a material: peak cohesion, friction angle and tensile
 * strength, residual values with a dilation angle, a jointed flag and optional unsaturated
 * parameters. Each value is exposed through a property that raises change notifications carrying
 * old and new values, and most have an AtStage method that multiplies the stored value by the
 * owning material's factor for a staged stage. Residual getters return 0 unless the material is
 * plastic, and the IsPlastic override re-announces them so views refresh. toXML and fromXML use
 * matching keys, ConvertToUnit rescales the pressure values, and buildTree picks groups from
 * plasticity, stiffness type, groundwater settings and the flags.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RFC;

namespace RS3
{
	public class MohrCoulombStrength : MaterialStrength
	{
		private double _tensileStrength;
		private double _frictionAngle;
		private double _cohesion;
		private bool _isJointed;
		/// <summary>
		/// Protected, unlike the peak fields, so derived strength types can reach the residual
		/// values directly; the public getters mask them to 0 while the material is elastic.
		/// </summary>
		protected double _dilationAngle;
		protected double _frictionAngleResidual;
		protected double _cohesionResidual;
		protected double _tensileStrengthResidual;
		/// <summary>
		/// Exposed as UseUnsaturatedParameters; the XML key uses that property name, not the field
		/// name.
		/// </summary>
		private bool _useUnsaturatedStrength;
		/// <summary>
		/// Marked as an angle like the friction angles, so ConvertToUnit leaves it untouched.
		/// </summary>
		private double _unsaturatedShearStrengthPhiB;
		private double _unsaturatedShearStrengthAirEntry;

		public MohrCoulombStrength(MaterialData m) : base(m)
		{
		}

		/// <summary>
		/// Peak and unsaturated values go through setters on the new object, so each differing
		/// value raises a notification there. Residual and dilation values are copied field to
		/// field because their getters would return 0 for an elastic source and lose the stored
		/// numbers.
		/// </summary>
		public override MaterialStrength internal_clone(MaterialData m)
		{
			MohrCoulombStrength x = new MohrCoulombStrength(m);
			x.TensileStrength = TensileStrength;
			x.FrictionAngle = FrictionAngle;
			x.Cohesion = Cohesion;
			x._isJointed = _isJointed;
			x._dilationAngle = _dilationAngle;
			x._frictionAngleResidual = _frictionAngleResidual;
			x._cohesionResidual = _cohesionResidual;
			x._tensileStrengthResidual = _tensileStrengthResidual;
			x.UseUnsaturatedParameters = UseUnsaturatedParameters;
			x.UnsaturatedShearStrengthPhiB = UnsaturatedShearStrengthPhiB;
			x.UnsaturatedShearStrengthAirEntry = UnsaturatedShearStrengthAirEntry;
			return x;
		}

		/// <summary>
		/// The Mohr-Coulomb shear strength expression as a LaTeX string: shear strength equals
		/// effective cohesion plus effective normal stress times the tangent of the effective
		/// friction angle.
		/// </summary>
		public override string Formula => @"\tau = c' + \sigma'_{n} \tan{\phi'}";

		public override void restoreDefaults(Units units)
		{
			// Large-default units get 10.5 and the others 0.0105, a factor of 1000 apart, both
			// passed through units.convert_pressure; residual cohesion starts equal to peak.
			if (units.UseLargeDefaults)
			{
				Cohesion = units.convert_pressure(10.5, 1);
				_cohesionResidual = units.convert_pressure(10.5, 1);
			}
			else
			{
				Cohesion = units.convert_pressure(0.0105, 1);
				_cohesionResidual = units.convert_pressure(0.0105, 1);
			}

			// Peak values and IsJointed use their setters and may raise notifications; residual,
			// dilation and _useUnsaturatedStrength are written straight to fields and raise
			// nothing.
			IsPlastic = false;
			TensileStrength = units.convert_pressure(0, 1);
			_tensileStrengthResidual = units.convert_pressure(0, 1);
			// Residual friction angle starts equal to peak at 35, as tensile strength starts at
			// zero for both peak and residual.
			FrictionAngle = 35;
			_frictionAngleResidual = 35;
			_dilationAngle = 0.0;
			IsJointed = false;
			_useUnsaturatedStrength = false;
			UnsaturatedShearStrengthPhiB = 0;
			UnsaturatedShearStrengthAirEntry = 0;
		}

		#region I/O

		/// <inheritdoc />
		/// <summary>
		/// Writes the object to xml so that it may be saved.
		/// </summary>
		/// <param name="xDoc">The xml document to write to</param>
		/// <returns></returns>
		public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			// Base data first; every key here, including UseUnsaturatedParameters for the
			// _useUnsaturatedStrength field, must match the key read back in fromXML.
			base.toXML(xStrength, xDoc);
			xStrength.Item("TensileStrength", _tensileStrength);                // Peak Tensile Strength
			xStrength.Item("FrictionAngle", _frictionAngle);			   		// Peak Friction Angle
			xStrength.Item("Cohesion", _cohesion);		    					// Peak Cohesion
			xStrength.Item("IsJointed", _isJointed);			   				// Jointed Material
			//Residual strength Mohr-Coulomb

			xStrength.Item("DilationAngle", _dilationAngle);		    	   
			xStrength.Item("FrictionAngleResidual", _frictionAngleResidual);
			xStrength.Item("CohesionResidual", _cohesionResidual);
			xStrength.Item("TensileStrengthResidual", _tensileStrengthResidual);

			//Unsaturated Strength Mohr-Coulomb
			xStrength.Item("UseUnsaturatedParameters", _useUnsaturatedStrength);
			xStrength.Item("UnsaturatedShearStrengthPhiB", _unsaturatedShearStrengthPhiB);
			xStrength.Item("UnsaturatedShearStrengthAirEntry", _unsaturatedShearStrengthAirEntry);

			return xStrength;
		}

		/// <summary>
		/// Reads the object from xml so that it may be loaded.
		/// </summary>
		/// <param name="xStrength">The xml element that corresponds to the MohrCoulombStrength to load</param>
		/// <param name="xDoc">The xml document with all the nodes referenced by the project.</param>
		public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			// Each read passes the field's current value as Item's second argument, the fallback
			// for that key; fields are assigned directly, so loading raises no notifications and
			// residual values load even for an elastic material.
			base.fromXML(xStrength, xDoc);
			_tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
			_frictionAngle = xStrength.Item("FrictionAngle", _frictionAngle);
			_cohesion = xStrength.Item("Cohesion", _cohesion);
			_isJointed = xStrength.Item("IsJointed", _isJointed);

			//Residual strength Mohr-Coulomb
			_dilationAngle = xStrength.Item("DilationAngle", _dilationAngle);
			_frictionAngleResidual = xStrength.Item("FrictionAngleResidual", _frictionAngleResidual);
			_cohesionResidual = xStrength.Item("CohesionResidual", _cohesionResidual);
			_tensileStrengthResidual = xStrength.Item("TensileStrengthResidual", _tensileStrengthResidual);

			//Unsaturated Strength Mohr-Coulomb
			_useUnsaturatedStrength = xStrength.Item("UseUnsaturatedParameters", _useUnsaturatedStrength);
			_unsaturatedShearStrengthPhiB = xStrength.Item("UnsaturatedShearStrengthPhiB", _unsaturatedShearStrengthPhiB);
			_unsaturatedShearStrengthAirEntry = xStrength.Item("UnsaturatedShearStrengthAirEntry", _unsaturatedShearStrengthAirEntry);
		}

		#endregion

		#region Unit Conversion

		/// <summary>
		/// Converts the values associated with this object to the specified Unit.
		/// </summary>
		/// <param name="newUnit">The Unit to convert the value to.</param>
		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			// Only the four pressure-valued fields are rescaled; friction, dilation and
			// unsaturated angles and the unitless air entry value keep their numbers. Writing to
			// fields bypasses the setters, so a conversion raises no change notifications.
			_tensileStrength   = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.pressure, 3);
			_cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.pressure, 3);
			_cohesionResidual  = Units.SpecialConversions(_cohesionResidual, oldUnit, newUnit, Unit.UnitType.pressure, 3);
			_tensileStrengthResidual = Units.SpecialConversions(_tensileStrengthResidual, oldUnit, newUnit, Unit.UnitType.pressure, 3);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The residual getters depend on IsPlastic, so toggling it re-announces all four residual
		/// properties without changing their stored values.
		/// </summary>
		public override bool IsPlastic
		{
			get { return base.IsPlastic; }
			set
			{
				base.IsPlastic = value;
				RaisePropertyChanged("DilationAngle");
				RaisePropertyChanged("FrictionAngleResidual");
				RaisePropertyChanged("CohesionResidual");
				RaisePropertyChanged("TensileStrengthResidual");
			}
		}

		#region Peak Strength Parameters

		/// <summary>
		/// Peak Tensile Strength
		/// </summary>
		[DisplayProperty("Peak Tensile Strength", @"[0,inf)", UnitCategory: Unit.UnitType.pressure,
			upgrade_key: "TensileStrength")]
		public double TensileStrength
		{
			get { return _tensileStrength; }
			set
			{
				// Equality guard: assigning the current value raises nothing, a change reports old
				// and new values.
				if (_tensileStrength != value)
				{
					double t_OldValue = _tensileStrength;
					_tensileStrength = value;
					RaisePropertyChanged("TensileStrength", t_OldValue, value);
				}
			}
		}

		/// <summary>
		/// Unstaged stages get the stored value; a staged stage gets it times its
		/// MohrCoulomb_TensileStrength factor, e.g. 0.5 with a factor of 2 gives 1.
		/// </summary>
		public double TensileStrengthAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _tensileStrength;
			return _tensileStrength * material.StageFactors[s].MohrCoulomb_TensileStrength;
		}

		/// <summary>
		/// Peak Friction Angle.
		/// </summary>
		[SearchableProperty(Searchable: true, Browseable: true)]
		[DisplayName("Friction Angle")]
		[DisplayProperty("Peak Friction Angle", @"[0,90]", UnitCategory: Unit.UnitType.angle,
			upgrade_key: "FrictionAngle")]
		public double FrictionAngle
		{
			get { return _frictionAngle; }
			set
			{
				if (_frictionAngle != value)
				{
					double t_oldValue = _frictionAngle;
					_frictionAngle = value;
					RaisePropertyChanged("FrictionAngle", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// The angle itself is scaled, not its tangent: 35 with a factor of 0.8 gives 28.
		/// </summary>
		public double FrictionAngleAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _frictionAngle;
			return _frictionAngle * material.StageFactors[s].MohrCoulomb_FrictionAngle;
		}

		/// <summary>
		/// Peak Cohesion.
		/// </summary>
		[SearchableProperty(Searchable: true, Browseable: true)]
		[DisplayProperty("Peak Cohesion", @"[0,inf)", UnitCategory: Unit.UnitType.pressure,
			upgrade_key: "Cohesion")]
		public double Cohesion
		{
			get { return _cohesion; }
			set
			{
				if (_cohesion != value)
				{
					double t_oldValue = _cohesion;
					_cohesion = value;
					RaisePropertyChanged("Cohesion", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// Same scheme as the other peak values: cohesion 10.5 with a factor of 0.5 gives 5.25 for
		/// that stage.
		/// </summary>
		public double CohesionAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _cohesion;
			return _cohesion * material.StageFactors[s].MohrCoulomb_Cohesion;
		}

		/// <summary>
		/// Check to see if the material is jointed.
		/// This allows shear strength along a joint to be defined for the material.
		/// </summary>
		[ResettingProperty]
		[DisplayProperty("Jointed Material", "IsJointed")]
		public bool IsJointed
		{
			// A true value keeps the unsaturated strength group out of the tree built by
			// buildTree.
			get { return _isJointed; }
			set
			{
				if (_isJointed != value)
				{
					bool t_oldValue = _isJointed;
					_isJointed = value;
					RaisePropertyChanged("IsJointed", t_oldValue, value);
				}
			}
		}

		#endregion

		#region Residual Strength Parameters

		/// <summary>
		/// Dilation Angle.
		/// </summary>
		[SearchableProperty(Searchable: true, Browseable: true)]
		[DisplayName("Dilation Angle")]
		[DisplayProperty("Dilation Angle", @"[0,FrictionAngleResidual]", UnitCategory: Unit.UnitType.angle,
			upgrade_key: "DilationAngle")]
		public double DilationAngle
		{
			// Returns 0 whenever the material is elastic while the setter still stores the
			// assigned value; e.g. setting 5 on an elastic material reads back 0 until IsPlastic
			// becomes true, then 5.
			get
			{
				double ret = 0;
				if (IsPlastic)
				{
					ret = _dilationAngle;
				}
				return ret;
			}
			set
			{
				if (value != _dilationAngle)
				{
					double t_oldValue = _dilationAngle;
					_dilationAngle = value;
					RaisePropertyChanged("DilationAngle", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// Uses the field, not the masked getter, so an elastic material still gets the stored
		/// dilation angle scaled by the stage factor.
		/// </summary>
		public double DilationAngleAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _dilationAngle;
			return _dilationAngle * material.StageFactors[s].MohrCoulomb_DilationAngle;
		}

		/// <summary>
		/// Residual Friction Angle.
		/// </summary>
		[DisplayProperty("Residual Friction Angle", @"[0,90]", UnitCategory: Unit.UnitType.angle,
			upgrade_key: "FrictionAngleResidual")]
		public double FrictionAngleResidual
		{
			// Masked like the dilation angle: 0 while elastic, the stored residual once plastic.
			get
			{
				double ret = 0;
				if (IsPlastic)
				{
					ret = _frictionAngleResidual;
				}
				return ret;
			}
			set
			{
				if (value != _frictionAngleResidual)
				{
					double t_oldValue = _frictionAngleResidual;
					_frictionAngleResidual = value;
					RaisePropertyChanged("FrictionAngleResidual", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// Like every residual AtStage method here, reads the backing field and so ignores
		/// IsPlastic.
		/// </summary>
		public double FrictionAngleResidualAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _frictionAngleResidual;
			return _frictionAngleResidual * material.StageFactors[s].MohrCoulomb_FrictionAngleResidual;
		}

		/// <summary>
		/// Residual Cohesion.
		/// </summary>
		[DisplayProperty("Residual Cohesion", @"[0,inf)", UnitCategory: Unit.UnitType.pressure,
			upgrade_key: "CohesionResidual")]
		public double CohesionResidual
		{
			// Masked by IsPlastic like the other residual getters.
			get
			{
				double ret = 0;
				if (IsPlastic)
				{
					ret = _cohesionResidual;
				}
				return ret;
			}
			set
			{
				if (value != _cohesionResidual)
				{
					double t_oldValue = _cohesionResidual;
					_cohesionResidual = value;
					RaisePropertyChanged("CohesionResidual", t_oldValue, value);
				}
			}
		}

		public double CohesionResidualAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _cohesionResidual;
			return _cohesionResidual * material.StageFactors[s].MohrCoulomb_CohesionResidual;
		}

		/// <summary>
		/// Residual Tensile Strength.
		/// </summary>
		[DisplayProperty("Residual Tensile Strength", @"[0,inf)", UnitCategory: Unit.UnitType.pressure,
			upgrade_key: "TensileStrengthResidual")]
		public double TensileStrengthResidual
		{
			// Masked by IsPlastic; TensileStrengthResidualAtStage reads the field instead.
			get
			{
				double ret = 0;
				if (IsPlastic)
				{
					ret = _tensileStrengthResidual;
				}
				return ret;
			}
			set
			{
				if (value != _tensileStrengthResidual)
				{
					double t_oldValue = _tensileStrengthResidual;
					_tensileStrengthResidual = value;
					RaisePropertyChanged("TensileStrengthResidual", t_oldValue, value);
				}
			}
		}

		public double TensileStrengthResidualAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _tensileStrengthResidual;
			return _tensileStrengthResidual * material.StageFactors[s].MohrCoulomb_TensileStrengthResidual;
		}
		#endregion

		#region Unsaturated Strength Parameters
		/// <summary>
		/// Boolean flag to indicate whether traditional or unsaturated Mohr-Coulomb shear strength should be
		/// used.
		/// </summary>
		[ResettingProperty]
		[DisplayProperty("Use Unsaturated Parameters", "UseUnsaturatedParameters")]
		public bool UseUnsaturatedParameters
		{
			// In buildTree this flag decides whether the phi_b and air entry nodes appear under
			// the unsaturated group.
			get { return _useUnsaturatedStrength; }
			set
			{
				if (_useUnsaturatedStrength != value)
				{
					bool t_oldValue = _useUnsaturatedStrength;
					_useUnsaturatedStrength = value;
					RaisePropertyChanged("UseUnsaturatedParameters", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// The shear strength angle corresponding to matric suction in the unsaturated soils -> c = c' + (u_a - u_w)tan(phi_b), where phi_b is this value.
		/// </summary>
		[DisplayProperty("Unsaturated Shear Strength Angle", @"[0,90]", UnitCategory: Unit.UnitType.angle, upgrade_key: "UnsaturatedShearStrengthPhiB")]
		public double UnsaturatedShearStrengthPhiB
		{
			get { return _unsaturatedShearStrengthPhiB; }
			set
			{
				if (_unsaturatedShearStrengthPhiB != value)
				{
					double t_oldValue = _unsaturatedShearStrengthPhiB;
					_unsaturatedShearStrengthPhiB = value;
					RaisePropertyChanged("UnsaturatedShearStrengthPhiB", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// UseUnsaturatedParameters is not checked here, so the stored angle comes back scaled by
		/// the MohrCoulomb_UnsaturatedPhiB factor even when the flag is off.
		/// </summary>
		public double UnsaturatedShearStrengthPhiBAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _unsaturatedShearStrengthPhiB;
			return _unsaturatedShearStrengthPhiB * material.StageFactors[s].MohrCoulomb_UnsaturatedPhiB;
		}

		/// <summary>
		/// Air entry value used with the unsaturated shear strength parameters.
		/// </summary>
		[DisplayProperty("Air Entry Value", @"[0,inf)", UnitCategory: Unit.UnitType.none,
			upgrade_key: "UnsaturatedShearStrengthAirEntry")]
		public double UnsaturatedShearStrengthAirEntry
		{
			// Marked UnitType.none, so ConvertToUnit does not rescale it.
			get { return _unsaturatedShearStrengthAirEntry; }
			set
			{
				if (_unsaturatedShearStrengthAirEntry != value)
				{
					double t_oldValue = _unsaturatedShearStrengthAirEntry;
					_unsaturatedShearStrengthAirEntry = value;
					RaisePropertyChanged("UnsaturatedShearStrengthAirEntry", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// Scaled by its own MohrCoulomb_UnsaturatedAirEntry stage factor, independent of the flag.
		/// </summary>
		public double UnsaturatedShearStrengthAirEntryAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _unsaturatedShearStrengthAirEntry;
			return _unsaturatedShearStrengthAirEntry * material.StageFactors[s].MohrCoulomb_UnsaturatedAirEntry;
		}

		#endregion
		#endregion

		#region Property -> Tree Manipulation

		/// <summary>
		/// Used to construct the property tree for display.
		/// </summary>
		/// <returns></returns>
		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			// Anything other than an RS3Project gets back the tree without any of the nodes below.
			RS3Project p = proj as RS3Project;
			RFCPropertyTree t = new RFCPropertyTree(this);
			if (p != null)
			{
				t.AddNodeToRoot("IsPlastic", eRFCPropertyTreeFilters.commonly_searched);

				int peak = t.AddNodeToRoot("Peak Strength", eRFCPropertyTreeFilters.commonly_searched);
				t.AddNodeAsChild(peak, "Cohesion", eRFCPropertyTreeFilters.commonly_searched);
				t.AddNodeAsChild(peak, "FrictionAngle", eRFCPropertyTreeFilters.commonly_searched);
				t.AddNodeAsChild(peak, "TensileStrength", eRFCPropertyTreeFilters.commonly_searched);

				// The residual group needs a plastic material and a stiffness type other than
				// DUNCAN_CHANG_HYPERBOLIC; an elastic or hyperbolic material shows only peak
				// values.
				if (IsPlastic && material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
				{
					int residual = t.AddNodeToRoot("Residual Strength", eRFCPropertyTreeFilters.commonly_searched);
					t.AddNodeAsChild(residual, "CohesionResidual", eRFCPropertyTreeFilters.commonly_searched);
					t.AddNodeAsChild(residual, "FrictionAngleResidual", eRFCPropertyTreeFilters.commonly_searched);
					t.AddNodeAsChild(residual, "TensileStrengthResidual", eRFCPropertyTreeFilters.commonly_searched);
					t.AddNodeAsChild(residual, "DilationAngle", eRFCPropertyTreeFilters.commonly_searched);
					// UseSSR appears only when p.SSRSetting.SRF_is_on is true and CanSSR passes,
					// and only inside the residual group.
					if (p.SSRSetting.SRF_is_on)
					{
						if (CanSSR())
						{
							t.AddNodeAsChild(residual, "UseSSR", eRFCPropertyTreeFilters.commonly_searched);
						}
					}
				}

				//The Unsaturated properties are added when groundwater is not fully saturated or the material has a phreatic surface.
				if (p.GWSetting.Method != GWMethod.FullySaturated || material.Hydraulic.Phreatic.Type != HydraulicPhreatic.PhreaticType.None)
				{
					// The group also needs a non-jointed, plastic material, but unlike the
					// residual group ignores the stiffness type. Its two value nodes show only
					// once UseUnsaturatedParameters is true; e.g. a partly saturated project with
					// a plastic, non-jointed material and the flag off shows just the flag.
					if(!IsJointed && IsPlastic)
					{
						//Unsaturated Strength Properties
						int unsat = t.AddNodeToRoot("Unsaturated Strength", eRFCPropertyTreeFilters.commonly_searched);
						t.AddNodeAsChild(unsat, "UseUnsaturatedParameters", eRFCPropertyTreeFilters.commonly_searched);
						if (UseUnsaturatedParameters)
						{
							t.AddNodeAsChild(unsat, "UnsaturatedShearStrengthPhiB", eRFCPropertyTreeFilters.commonly_searched);
							t.AddNodeAsChild(unsat, "UnsaturatedShearStrengthAirEntry", eRFCPropertyTreeFilters.commonly_searched);
						}	
					}					
				}
			}

			return t;
		}

		#endregion
	}
}
