using System;
using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// The kinds of bolt. The compute file parts name them in several ways; each other spelling is
    /// an alias of the same kind: the element kinds (Anchor, Bonded, Shear, Cable, Grout) and the
    /// three kinds that have a bolt interface (MEDIUM, STEEL, MECHANICAL).
    /// </summary>
    public enum BoltType
    {
        /// <summary>
        /// No kind yet.
        /// </summary>
        NONE,
        END_ANCHORED,
        FULLY_BONDED,
        CABLE_BOLT_PLAIN,
        SWELLEX,
        CABLE_BOLT_RESIN_GROUT,

        ENDANCHOR = END_ANCHORED,
        Anchor = END_ANCHORED,
        FULLYBONDED = FULLY_BONDED,
        Bonded = FULLY_BONDED,
        PLAINSTRANDCABLE = CABLE_BOLT_PLAIN,
        PlainStrandCable = CABLE_BOLT_PLAIN,
        Shear = CABLE_BOLT_PLAIN,
        MEDIUM = CABLE_BOLT_PLAIN,
        SWELLex = SWELLEX,
        Cable = SWELLEX,
        MECHANICAL = SWELLEX,
        TIEBACK = CABLE_BOLT_RESIN_GROUT,
        TieBack = CABLE_BOLT_RESIN_GROUT,
        Grout = CABLE_BOLT_RESIN_GROUT,
        STEEL = CABLE_BOLT_RESIN_GROUT,
    }

    /// <summary>
    /// The shapes of the bulges of a plain strand cable.
    /// </summary>
    public enum BulgeType
    {
        SINGLE,
        DOUBLE,
    }

    /// <summary>
    /// A bolt whose steel has a diameter, a modulus and tensile capacities (end anchored and fully
    /// bonded bolts), optionally pretensioned.
    /// </summary>
    public class SteelBolt
    {
        public double BoltDiameter { get; set; } = 0.019;

        /// <summary>
        /// The bolt's diameter (<see cref="BoltDiameter"/>).
        /// </summary>
        public double Diameter => BoltDiameter;

        public double Modulus { get; set; } = 200000;

        public double TensileCapacity { get; set; } = 0.1;

        public double TensileCapacityResidual { get; set; }

        public double PreTensioningForce { get; set; }

        /// <summary>
        /// Whether the pretension stays constant (rather than being a starting force).
        /// </summary>
        public bool IsConstantForce { get; set; }

        /// <summary>
        /// The area of the bolt's cross-section, π d² / 4.
        /// </summary>
        public double getCrossSectionalArea()
        {
            return Math.PI * BoltDiameter * BoltDiameter / 4;
        }
    }

    /// <summary>
    /// A bolt anchored at its ends only.
    /// </summary>
    public class EndAnchoredBolt : SteelBolt
    {
    }

    /// <summary>
    /// A bolt bonded to the rock along its length.
    /// </summary>
    public class FullyBondedBolt : SteelBolt
    {
        /// <summary>
        /// Whether the bolt responds to the shear displacement of the joints it crosses.
        /// </summary>
        public bool IsJointShear { get; set; }
    }

    /// <summary>
    /// A plain strand cable in grout: the cable and its bond (the grout's water-cement ratio and
    /// the borehole), with optional bulges.
    /// </summary>
    public class PlainStrandCableBolt
    {
        public double CableDiameter { get; set; } = 0.0152;

        public double CableModulus { get; set; } = 200000;

        /// <summary>
        /// The cable's peak tensile capacity.
        /// </summary>
        public double CablePeak { get; set; } = 0.25;

        public double ResidualCablePeak { get; set; }

        public double BoreholeDiameter { get; set; } = 0.048;

        public double WaterCementRatio { get; set; } = 0.35;

        /// <summary>
        /// Whether the bond's shear stiffness is the constant <see cref="Stiffness"/>.
        /// </summary>
        public bool IsConstantShearStiffness { get; set; }

        public double Stiffness { get; set; }

        public bool HasBulge { get; set; }

        public BulgeType BulgeTypeIndex { get; set; }

        /// <summary>
        /// Where the bulges are, in percent of the bolt length from its head.
        /// </summary>
        public List<double> BulgePercentages { get; set; } = new List<double>();

        /// <summary>
        /// Whether the bolt is pulled out by <see cref="Force"/>.
        /// </summary>
        public bool IsPullOutForce { get; set; }

        public double Force { get; set; }

        /// <summary>
        /// Whether face plates are attached at the bolt's head.
        /// </summary>
        public bool IsAttachedFacePlates { get; set; }

        /// <summary>
        /// Whether the bolt responds to the shear displacement of the joints it crosses.
        /// </summary>
        public bool IsJointShear { get; set; }

        /// <summary>
        /// The area of the cable's cross-section, π d² / 4.
        /// </summary>
        public double getCrossSectionalArea()
        {
            return Math.PI * CableDiameter * CableDiameter / 4;
        }
    }

    /// <summary>
    /// A Swellex (friction) bolt: its tube and its bond to the rock.
    /// </summary>
    public class SwellexBolt
    {
        public double BoltDiameter { get; set; } = 0.0254;

        public double BoltModulus { get; set; } = 200000;

        public double TensileCapacity { get; set; } = 0.1;

        public double ResidualTensileCapacity { get; set; }

        public double BondShearStiffness { get; set; } = 100;

        public double BondStrength { get; set; } = 0.1;

        public double PreTensioningForce { get; set; }

        public bool IsConstantForce { get; set; }

        public bool IsPullOutForce { get; set; }

        public double Force { get; set; }

        /// <summary>
        /// The rock face area each bolt supports.
        /// </summary>
        public double TributaryArea { get; set; } = 1;

        /// <summary>
        /// Whether face plates are attached at the bolt's head.
        /// </summary>
        public bool IsAttachedFacePlates { get; set; }

        /// <summary>
        /// Whether the bolt responds to the shear displacement of the joints it crosses.
        /// </summary>
        public bool IsJointShear { get; set; }

        /// <summary>
        /// The area of the bolt's cross-section, π d² / 4.
        /// </summary>
        public double getCrossSectionalArea()
        {
            return Math.PI * BoltDiameter * BoltDiameter / 4;
        }
    }

    /// <summary>
    /// A tieback: a tendon with a grouted bond length.
    /// </summary>
    public class TieBackBolt
    {
        public double BoltDiameter { get; set; } = 0.019;

        public double Modulus { get; set; } = 200000;

        public double TensileCapacity { get; set; } = 0.1;

        public double TensileCapacityResidual { get; set; }

        public double BondShearStiffness { get; set; } = 100;

        public double BondStrength { get; set; } = 0.1;

        public double PreTensioningForce { get; set; }

        public bool IsConstantForce { get; set; }

        public bool IsPullOutForce { get; set; }

        public double Force { get; set; }

        /// <summary>
        /// The tendon's diameter (<see cref="BoltDiameter"/>).
        /// </summary>
        public double Diameter => BoltDiameter;

        public double BoreholeDiameter { get; set; } = 0.1;

        /// <summary>
        /// The rock face area each tieback supports.
        /// </summary>
        public double TributaryArea { get; set; } = 1;

        /// <summary>
        /// Whether face plates are attached at the bolt's head.
        /// </summary>
        public bool IsAttachedFacePlates { get; set; }

        /// <summary>
        /// Whether the bolt responds to the shear displacement of the joints it crosses.
        /// </summary>
        public bool IsJointShear { get; set; }

        /// <summary>
        /// Whether the bond length is given in percent of the bolt length (<see cref="PercentLength"/>)
        /// rather than as a length (<see cref="Length"/>).
        /// </summary>
        public bool IsPercentLength { get; set; } = true;

        public double PercentLength { get; set; } = 50;

        public double Length { get; set; } = 1;

        /// <summary>
        /// Whether a secondary bond length follows the first.
        /// </summary>
        public bool IsSecondaryBondLength { get; set; }

        /// <summary>
        /// The kind of the secondary bond, numbered from 1.
        /// </summary>
        public int SecondaryBondType { get; set; } = 1;

        public double SecondaryPercentLength { get; set; }

        public double SecondaryLength { get; set; }

        /// <summary>
        /// The installation code of the tieback, as a number.
        /// </summary>
        public int Installation { get; set; }

        /// <summary>
        /// The area of the tendon's cross-section, π d² / 4.
        /// </summary>
        public double getCrossSectionalArea()
        {
            return Math.PI * BoltDiameter * BoltDiameter / 4;
        }
    }
}
