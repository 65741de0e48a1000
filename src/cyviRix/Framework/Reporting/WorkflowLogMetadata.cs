using System;

namespace cyviRix.Framework.Reporting
{
    /// <summary>
    /// Workflow Log StepTags
    /// </summary>
    public enum WorkflowLogStepTagEnum
    {
        AccountChange,
        FinancialsChange,
        SuperbillProcedureChange,
        FinancialsError,
        CreditCardError,
        SuperbillSync
    }

    /// <summary>
    /// Interface used to capture the Metadata of the StepXXX based on the StepTags
    /// </summary>
    public interface IWorkflowLogMetadata : IEquatable<IWorkflowLogMetadata>
    {
        /// <summary>
        /// Formats Step Metadata to Print on PDF
        /// </summary>
        /// <returns>Returns <see cref="string"/> property</returns>
        string ToMetadataStepText();
    }
}
