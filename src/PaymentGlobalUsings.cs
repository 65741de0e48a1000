// The generated payment classes live in three namespaces that their users import nowhere.
global using BeldaRel.Framework.Payments.Data;
global using Dralano.Billing.WebServicePccSec.ResponseSchema;
global using Dralano.Payments.ClearingHouse;
