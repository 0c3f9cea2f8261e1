using System;
using System.Collections.Generic;
using RFC;

namespace RS3
{
    /// <summary>
    /// The results of one stage (or one strength reduction factor) of a computed project: the
    /// solid and groundwater results, read from the result files in the project's results folder.
    /// </summary>
    public partial class ResultsForStage
    {
        /// <summary>
        /// Makes the results of a stage (srf is <see cref="SRFValue.SRFNONE"/> for an ordinary
        /// stage); nothing is read yet.
        /// </summary>
        public ResultsForStage(ResultsCache cache, Stage stage, SRFValue srf)
        {
            Cache = cache;
            CurrentStage = stage;
            CurrentSRF = srf;
        }

        /// <summary>
        /// The cache (and through it the project) the results belong to.
        /// </summary>
        public ResultsCache Cache { get; private set; }

        /// <summary>
        /// The stage of the results.
        /// </summary>
        public Stage CurrentStage { get; private set; }

        /// <summary>
        /// The strength reduction factor of the results; SRFNONE for an ordinary stage.
        /// </summary>
        public SRFValue CurrentSRF { get; private set; }

        /// <summary>
        /// The number of records of the node sections: the node count of the stage's misc file
        /// header (the mesh's nodes and those the compute file adds, such as jointed copies), or
        /// the mesh's node count while that file cannot be read.
        /// </summary>
        public ulong TotalNumNodes
        {
            get
            {
                if (_totalNumNodes == null)
                {
                    var misc = new TokenFileReader();
                    if (!misc.Open(Results.getResultsMiscFilename(Cache.BaseFileName, CurrentStage, CurrentSRF, Cache.Project, Cache.SRFValueToIndex)))
                        return (ulong)(Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).Nodes.Count;
                    misc.SeekToToken("HEADER");
                    misc.Reader.ReadDouble();
                    misc.Reader.ReadUInt64();
                    misc.Reader.ReadUInt64();
                    _totalNumNodes = misc.Reader.ReadUInt64();
                    misc.Close();
                }
                return _totalNumNodes.Value;
            }
        }

        private ulong? _totalNumNodes;

        /// <summary>
        /// The solid and groundwater results; null until <see cref="readResults"/> ran.
        /// </summary>
        public ResultsSolidsForStage Solids { get; private set; }

        /// <summary>
        /// The joint results, read after the solid displacements they are derived from; null until
        /// <see cref="readResults"/> read the solids.
        /// </summary>
        public ResultsJointsForStage Joints { get; private set; }

        /// <summary>
        /// The liner results.
        /// </summary>
        public ResultsLinersForStage Liners { get; private set; } = new ResultsLinersForStage();

        /// <summary>
        /// Reads the stage's solid and groundwater results for the data types; false when neither
        /// the solids file nor the groundwater file could be read.
        /// </summary>
        public bool readResults(HashSet<ulong> solidTypes)
        {
            if (Solids == null)
                Solids = new ResultsSolidsForStage(this);
            bool read = Solids.readResults(solidTypes, false);
            if (read && Joints == null)
            {
                Joints = new ResultsJointsForStage(this);
                Joints.readResults();
            }
            return read;
        }

        /// <summary>
        /// The value of a user-data variable (a label of <see cref="Results.USER_DATA_VAR_LABELS"/>
        /// such as "sxx", "ppt" or "x") at a node of an element with the material: a solid result
        /// of this stage, the node's coordinate or the material's unit weight. MaxValue when there
        /// is none.
        /// </summary>
        public double getUserDataVarValue(int elementID, ulong nodeIndex, MaterialData mat, string varName)
        {
            Tuple<Results.UserDataSolidVars, Results.DataStageType> varType = Results.getUserDataVarType(varName);
            if (varType == null)
                return double.MaxValue;
            switch (varType.Item1)
            {
                case Results.UserDataSolidVars.LOC_X: return Cache.getMeshPoint(nodeIndex).X;
                case Results.UserDataSolidVars.LOC_Y: return Cache.getMeshPoint(nodeIndex).Y;
                case Results.UserDataSolidVars.LOC_Z: return Cache.getMeshPoint(nodeIndex).Z;
                case Results.UserDataSolidVars.MAT_UNIT_WEIGHT:
                    return mat == null ? double.MaxValue : mat.InitialConditions.UnitWeight;
            }
            ResultsSolidsMetaData.SOLID_DATA_TYPES solidType = Results.userDataVarToNonUserDataType(varType.Item1);
            if (solidType == ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
                return getMaterialParameterValue(mat, varType.Item1);
            bool isExtraElastic = Cache.getIsExtraElasticMaterial(CurrentStage, elementID);
            return Solids.getDataValue(elementID, nodeIndex, (ulong)solidType, mat, isExtraElastic, null, null);
        }

        /// <summary>
        /// The strength and hydraulic parameters a user-data variable can name, by the name of the
        /// strength model's or hydraulic property's value at a stage (its "…AtStage" method).
        /// </summary>
        private static readonly Dictionary<Results.UserDataSolidVars, string> MATERIAL_PARAMETERS = new Dictionary<Results.UserDataSolidVars, string>
        {
            [Results.UserDataSolidVars.PEAK_FRIC_ANGLE] = "FrictionAngle",
            [Results.UserDataSolidVars.RES_FRIC_ANGLE] = "FrictionAngleResidual",
            [Results.UserDataSolidVars.PEAK_COHESION] = "Cohesion",
            [Results.UserDataSolidVars.RES_COHESION] = "CohesionResidual",
            [Results.UserDataSolidVars.TENSILE_STRENGTH] = "TensileStrength",
            [Results.UserDataSolidVars.RES_TENSILE_STRENGTH] = "TensileStrengthResidual",
            [Results.UserDataSolidVars.DILATION_ANGLE] = "DilationAngle",
            [Results.UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE] = "UnsaturatedShearStrengthPhiB",
            [Results.UserDataSolidVars.AIR_ENTRY_VALUE] = "UnsaturatedShearStrengthAirEntry",
            [Results.UserDataSolidVars.COMPRESSIVE_STRENGTH] = "IntactCompressiveStrength",
            [Results.UserDataSolidVars.PEAK_MB] = "MbParameter",
            [Results.UserDataSolidVars.RES_MB] = "MbParameterResidual",
            [Results.UserDataSolidVars.PEAK_S] = "SParameter",
            [Results.UserDataSolidVars.RES_S] = "SParameterResidual",
            [Results.UserDataSolidVars.PEAK_A] = "AParameter",
            [Results.UserDataSolidVars.RES_A] = "AParameterResidual",
            [Results.UserDataSolidVars.DILATION_PARAMETER] = "DilationParameter",
            [Results.UserDataSolidVars.PEAK_DRUCKER_PRAGER_Q] = "QParameter",
            [Results.UserDataSolidVars.RES_DRUCKER_PRAGER_Q] = "QParameterResidual",
            [Results.UserDataSolidVars.PEAK_DRUCKER_PRAGER_K] = "KParameter",
            [Results.UserDataSolidVars.RES_DRUCKER_PRAGER_K] = "KParameterResidual",
            [Results.UserDataSolidVars.K] = "Permeability",
            [Results.UserDataSolidVars.K2_K1] = "K2K1Ratio",
            [Results.UserDataSolidVars.K3_K1] = "K3K1Ratio",
            [Results.UserDataSolidVars.MV] = "MV",
            [Results.UserDataSolidVars.WC_SAT] = "WCSat",
            [Results.UserDataSolidVars.WC_RES] = "WCRes",
        };

        /// <summary>
        /// A strength or hydraulic parameter of the material at this stage, for a variable that is
        /// no solid result; MaxValue when the material's strength model or hydraulic property has
        /// no such parameter, or for any other material property (those are not looked up here).
        /// </summary>
        private double getMaterialParameterValue(MaterialData mat, Results.UserDataSolidVars var)
        {
            if (mat == null || !MATERIAL_PARAMETERS.TryGetValue(var, out string name))
                return double.MaxValue;
            foreach (object source in new object[] { mat.Strength, mat.Hydraulic })
            {
                System.Reflection.MethodInfo atStage = source?.GetType().GetMethod(name + "AtStage", new[] { typeof(Stage) });
                if (atStage != null)
                    return (double)atStage.Invoke(source, new object[] { CurrentStage });
            }
            return double.MaxValue;
        }
    }
}
