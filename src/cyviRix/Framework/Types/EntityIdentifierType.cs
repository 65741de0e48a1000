using System.ComponentModel;

namespace cyviRix.Framework.Types
{
    /// <summary>
    /// This is for Non Standard PRM user.
    /// </summary>
    public enum PrmEntityBaseIdentifierType
    {
        [Description("Undefined")]
        Undefined = 0,
        [Description("Person")]
        Person = 1,    // Patient, Provider, Contact
        [Description("Corporation")]
        Corporation = 2,  // Corporation Location
    }

    /// <summary>
    /// This is for Standard PRM user.
    /// </summary>
    public enum PrmEntityIdentifierType
    {
        [Description("Undefined")]
        Undefined = 0,
        [Description("Patient")]
        Patient = 1,
        [Description("Provider")]
        Provider = 2,
        [Description("Account Responsible Party")]
        AccountResponsibleParty = 3,
        [Description("PRM User")]
        PrmUser = 4,
        [Description("Medical Service Provider")]
        MedicalServiceProvider = 100,
        [Description("Employer")]
        Employer = 101,
        [Description("Insurance Carrier")]
        InsuranceCarrier = 102,
    }
}
