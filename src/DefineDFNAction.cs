namespace RS3
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RFC;

    /// <summary>
    /// Action to define the DFN collection.
    /// </summary>
    public class DefineDFNAction : UndoableAction
    {
        #region Public

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="proj">The project.</param>
        /// <param name="dfns">The new DFN sets.</param>
        public DefineDFNAction(RS3Project proj, IReadOnlyList<DFN3DModel.DFNSetModel> dfns) :
            base("Define DFN")
        {
            _proj = proj;
            _newDFN = dfns;
            // The current library is copied here, at construction, so Undo can restore exactly the
            // sets that Do removed.
            _oldDFN = _proj.DFNLibrary.ToList();   // we need a copy here because the operation occurs after the copy is inserted.
            Log = "";

            // Marks mesh and results as affected, with different flags.
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Perform the operation. Returns true if all the DFN sets were replaced successfully.
        /// </summary>
        public override bool Do()
        {
            // Every removal and addition is tried even after one fails; the result is true only if
            // all succeed.
            try 
            {
                // remove old DFN.
                var removed = true;
                foreach (var old_dfn in _oldDFN)
                {
                    removed &= _proj.RemoveToolData(old_dfn);
                }

                // add new ones in.
                var added = true;
                foreach (var new_dfn in _newDFN)
                {
                    added &= _proj.AddToolData(new_dfn);
                }

                return removed && added;

            }
            catch (Exception)
            {
            }

            return false; //is fail
        }

        /// <summary>
        /// Undo the Operation
        /// </summary>
        public override bool Undo()
        {
            try 
            {

                var removed = true;
                // Undo mirrors Do: it removes the new sets and then adds back the old ones.
                foreach (var new_dfn in _newDFN)
                {
                    removed &= _proj.RemoveToolData(new_dfn);
                }

                // reset the DFN's
                var added = true;
                foreach (var old_dfn in _oldDFN)
                {
                    added &= _proj.AddToolData(old_dfn);
                }

                return removed && added;
            }
            catch (Exception)
            {

            }

            return false; //is fail
        }

        #endregion

        #region Protected & Private

        private RS3Project _proj;
        private IList<DFN3DModel.DFNSetModel> _oldDFN;
        private IReadOnlyList<DFN3DModel.DFNSetModel> _newDFN;
        #endregion
    }
}
