/*
 * Holds the peak and residual strength inputs of a Hoek-Brown rock material: intact compressive
 * strength, mb and s, plus residual mb, residual s and dilation. Each value has a property that
 * raises change notifications with old and new values, and an AtStage method that scales the
 * stored value by the owning material's per-stage factor when the stage is staged. Residual and
 * dilation getters report zero unless the material is plastic, and the IsPlastic override
 * re-announces them so bound views refresh. toXML and fromXML share the same element keys, and
 * buildTree chooses which properties are shown.
 */
using System.ComponentModel;
using System.Linq;
using RFC;

namespace RS3
{
	public class HoekBrownStrength : MaterialStrength
	{
		/// <summary>
		/// Stored in the current pressure unit; ConvertToUnit rescales this value and no other in
		/// the class.
		/// </summary>
		private double _intactCompressiveStrength;
		private double _mbParameter;
		private double _sParameter;
		/// <summary>
		/// Dilation and residual fields keep their values while the material is not plastic; only
		/// the public getters mask them to zero.
		/// </summary>
		private double _dilationParameter;
		private double _mbParameterResidual;
		private double _sParameterResidual;

		public HoekBrownStrength(MaterialData m) : base(m)
		{
		}

		/// <summary>
		/// Writes backing fields directly, so building the copy raises no change notifications.
		/// Residual and dilation values are read from fields rather than getters, because the
		/// getters return 0 when IsPlastic is false and would lose the stored residuals.
		/// </summary>
		public override MaterialStrength internal_clone(MaterialData m)
		{
			HoekBrownStrength ret = new HoekBrownStrength(m);
			ret._intactCompressiveStrength = IntactCompressiveStrength;
			ret._mbParameter = MbParameter;
			ret._sParameter = SParameter;
			ret._dilationParameter = _dilationParameter;
			ret._mbParameterResidual = _mbParameterResidual;
			ret._sParameterResidual = _sParameterResidual;
			ret._isJointed = _isJointed;
			return ret;
		}

		public override void restoreDefaults(Units units)
		{
			// 100 is passed through units.convert_pressure, so the default strength is expressed
			// in the project's current pressure unit.
			_intactCompressiveStrength = units.convert_pressure(100, 0);
			// Set through the property so the residual and dilation notifications in the IsPlastic
			// override fire; every other default is written straight to its field and raises
			// nothing.
			IsPlastic = false;
			_mbParameter = 1;
			_mbParameterResidual = 1;
			// Peak and residual defaults match (mb 1, s 0.001), so a material switched to plastic
			// starts with residual strength equal to peak.
			_sParameter = 0.001;
			_sParameterResidual = 0.001;
			_dilationParameter = 0.0;
			_isJointed = false;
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
			// Base data is written first; the keys below must stay identical to those read in
			// fromXML or saved values will not load back.
			base.toXML(xStrength, xDoc);
			xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);					
			xStrength.Item("MbParameter", _mbParameter);												
			xStrength.Item("SParameter", _sParameter);													
			xStrength.Item("DilationParameter", _dilationParameter);                                    
			xStrength.Item("MbParameterResidual", _mbParameterResidual);								
			xStrength.Item("SParameterResidual", _sParameterResidual);									
			xStrength.Item("IsJointed", _isJointed);													

			return xStrength;
		}

		/// <inheritdoc />
		/// <summary>
		/// Reads the object from xml so that it may be loaded.
		/// </summary>
		/// <param name="xStrength">The xml element that corresponds to the HoekBrownStrength to load</param>
		/// <param name="xDoc">The xml document with all the nodes referenced by the project.</param>
		public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xStrength, xDoc);
			// Each read passes the field's current value as Item's second argument, the fallback
			// for that key; fields are assigned directly, so loading raises no change
			// notifications.
			_intactCompressiveStrength = xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);			
			_mbParameter = xStrength.Item("MbParameter", _mbParameter);						
			_sParameter = xStrength.Item("SParameter", _sParameter);						
			_dilationParameter = xStrength.Item("DilationParameter", _dilationParameter);	
			_mbParameterResidual = xStrength.Item("MbParameterResidual", _mbParameterResidual);	
			_sParameterResidual = xStrength.Item("SParameterResidual", _sParameterResidual);				
			_isJointed = xStrength.Item("IsJointed", _isJointed);			
		}

		#endregion

		#region Unit Conversion
		/// <inheritdoc />
		/// <summary>
		/// Converts the values associated with this object to the specified Unit.
		/// </summary>
		/// <param name="newUnit">The Unit to convert the value to.</param>
		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			// Only this value carries a pressure unit; mb, s and dilation are marked
			// UnitType.none. Going through the property raises a notification when the converted
			// value differs.
			IntactCompressiveStrength = Units.SpecialConversions(_intactCompressiveStrength, oldUnit, newUnit, Unit.UnitType.pressure, 3);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The residual and dilation getters depend on IsPlastic, so each change here re-announces
		/// them even though their stored values are unchanged.
		/// </summary>
		public override bool IsPlastic
		{
			get { return base.IsPlastic; }
			set
			{
				base.IsPlastic = value;
				RaisePropertyChanged("DilationParameter");
				RaisePropertyChanged("MbParameterResidual");
				RaisePropertyChanged("SParameterResidual");
			}
		}

		#region Peak strength parameters

		/// <summary>
		/// Intact Compressive Strength.
		/// </summary>
		[SearchableProperty(Searchable: true, Browseable: true)]
		[DisplayName("Intact Compressive Strength")]
		[DisplayProperty("Compressive Strength", @"(0,inf)", UnitCategory: Unit.UnitType.pressure,
			upgrade_key: "IntactCompressiveStrength")]
		public double IntactCompressiveStrength
		{
			get { return _intactCompressiveStrength; }
			set
			{
				// The equality guard means assigning the current value raises nothing; real
				// changes report both old and new values.
				if (_intactCompressiveStrength != value)
				{
					double t_oldValue = _intactCompressiveStrength;
					_intactCompressiveStrength = value;
					RaisePropertyChanged("IntactCompressiveStrength", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// Returns the stored strength when stage s is not staged; otherwise scales it by that
		/// stage's factor, e.g. 100 with a factor of 0.8 gives 80. The stored value itself is never
		/// changed.
		/// </summary>
		public double IntactCompressiveStrengthAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _intactCompressiveStrength;
			return _intactCompressiveStrength * material.StageFactors[s].HoekBrown_IntactCompressiveStrength;
		}

		/// <summary>
		/// mb parameter.
		/// </summary>
		[SearchableProperty(Searchable: true, Browseable: true)]
		[DisplayName("mb")]
		[DisplayProperty("mb Parameter", @"[0,inf)", UnitCategory: Unit.UnitType.none,
			upgrade_key: "MbParameter")]
		public double MbParameter
		{
			get { return _mbParameter; }
			set
			{
				if (_mbParameter != value)
				{
					double t_oldValue = _mbParameter;
					_mbParameter = value;
					RaisePropertyChanged("MbParameter", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// Same scheme as the compressive strength: mb 2 with a stage factor of 0.5 gives 1 at that
		/// stage.
		/// </summary>
		public double MbParameterAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _mbParameter;
			return _mbParameter * material.StageFactors[s].HoekBrown_mbParameterPeak;
		}

		/// <summary>
		/// s parameter.
		/// </summary>
		[SearchableProperty(Searchable: true, Browseable: true)]
		[DisplayName("s")]
		[DisplayProperty("s Parameter", @"[0,inf)", UnitCategory: Unit.UnitType.none,
			upgrade_key: "SParameter")]
		public double SParameter
		{
			get { return _sParameter; }
			set
			{
				if (_sParameter != value)
				{
					double t_oldValue = _sParameter;
					_sParameter = value;
					RaisePropertyChanged("SParameter", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// Peak s uses its own stage factor, separate from the one applied to residual s.
		/// </summary>
		public double SParameterAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _sParameter;
			return _sParameter * material.StageFactors[s].HoekBrown_sParameterPeak;
		}
		#endregion

		#region Residual Strength Parameters

		/// <summary>
		/// Dilation Parameter.
		/// </summary>
		[SearchableProperty(Searchable: true, Browseable: true)]
		[DisplayName("Dilation")]
		[DisplayProperty("Dilation Parameter", @"[0,MbParameterResidual]", UnitCategory: Unit.UnitType.none,
			upgrade_key: "DilationParameter")]
		public double DilationParameter
		{
			// Reports 0 whenever the material is not plastic, while the setter still stores what
			// is assigned; e.g. after setting 0.5 on an elastic material the getter returns 0
			// until IsPlastic becomes true, then 0.5.
			get
			{
				double ret = 0;
				if (IsPlastic)
				{
					ret = _dilationParameter;
				}
				return ret;
			}
			set
			{
				if (value != _dilationParameter)
				{
					double t_oldValue = _dilationParameter;
					_dilationParameter = value;
					RaisePropertyChanged("DilationParameter", t_oldValue, value);
				}
			}
		}

		/// <summary>
		/// Reads the backing field rather than the property, so it returns the stored dilation
		/// scaled by the stage factor even when the material is not plastic.
		/// </summary>
		public double DilationParameterAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _dilationParameter;
			return _dilationParameter * material.StageFactors[s].HoekBrown_DilationParameter;
		}

		/// <summary>
		/// Residual mb Parameter.
		/// </summary>
		[DisplayProperty("Residual mb Parameter", @"[0,inf)", UnitCategory: Unit.UnitType.none,
			upgrade_key: "MbParameterResidual")]
		public double MbParameterResidual
		{
			// Masked like the dilation getter: 0 while elastic, the stored residual mb once
			// plastic.
			get
			{
				double ret = 0;
				if (IsPlastic)
				{
					ret = _mbParameterResidual;
				}
				return ret;
			}
			set
			{
				if (value != _mbParameterResidual)
				{
					double t_oldValue = _mbParameterResidual;
					_mbParameterResidual = value;
					RaisePropertyChanged("MbParameterResidual", t_oldValue, value);
				}
			}
		}

		public double MbParameterResidualAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _mbParameterResidual;
			return _mbParameterResidual * material.StageFactors[s].HoekBrown_mbParameterResidual;
		}

		/// <summary>
		/// Residual s Parameter.
		/// </summary>
		[DisplayProperty("Residual s Parameter", @"[0,inf)", UnitCategory: Unit.UnitType.none,
			upgrade_key: "SParameterResidual")]
		public double SParameterResidual
		{
			// Also masked by IsPlastic, while SParameterResidualAtStage reads the field and is
			// not.
			get
			{
				double ret = 0;
				if (IsPlastic)
				{
					ret = _sParameterResidual;
				}
				return ret;
			}
			set
			{
				if (value != _sParameterResidual)
				{
					double t_oldValue = _sParameterResidual;
					_sParameterResidual = value;
					RaisePropertyChanged("SParameterResidual", t_oldValue, value);
				}
			}
		}

		public double SParameterResidualAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _sParameterResidual;
			return _sParameterResidual * material.StageFactors[s].HoekBrown_sParameterResidual;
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
			// A project that is not an RS3Project yields the tree as constructed, with none of the
			// nodes below added.
			RS3Project p = proj as RS3Project;
			RFCPropertyTree t = new RFCPropertyTree(this);
			if (p != null)
			{
				t.AddNodeToRoot("IsPlastic", eRFCPropertyTreeFilters.commonly_searched);

				int peak = t.AddNodeToRoot("Peak Strength", eRFCPropertyTreeFilters.commonly_searched);
				t.AddNodeAsChild(peak, "IntactCompressiveStrength", eRFCPropertyTreeFilters.commonly_searched);
				t.AddNodeAsChild(peak, "MbParameter", eRFCPropertyTreeFilters.commonly_searched);
				t.AddNodeAsChild(peak, "SParameter", eRFCPropertyTreeFilters.commonly_searched);

				// The residual group exists only for plastic materials, matching the getters that
				// hide residual values otherwise.
				if (IsPlastic)
				{
					int residual = t.AddNodeToRoot("Residual Strength", eRFCPropertyTreeFilters.commonly_searched);
					t.AddNodeAsChild(residual, "MbParameterResidual", eRFCPropertyTreeFilters.commonly_searched);
					t.AddNodeAsChild(residual, "SParameterResidual", eRFCPropertyTreeFilters.commonly_searched);
					t.AddNodeAsChild(residual, "DilationParameter", eRFCPropertyTreeFilters.commonly_searched);

					// UseSSR is offered only when p.SSRSetting.SRF_is_on is true and CanSSR also
					// passes.
					if (p.SSRSetting.SRF_is_on)
					{
						if (CanSSR())
						{
							t.AddNodeAsChild(residual, "UseSSR", eRFCPropertyTreeFilters.commonly_searched);
						}
					}
				}
			}
			return t;
		}

		#endregion

		#region Custom Setters

		/// <summary>
		/// Stored, cloned, saved and loaded with the other values, but not added to the property
		/// tree here.
		/// </summary>
		private bool _isJointed;
		public bool IsJointed
		{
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
	}
}
