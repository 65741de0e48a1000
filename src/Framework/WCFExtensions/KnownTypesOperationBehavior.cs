/*
 * Mono's WCF builds the DataContractSerializer of an operation without the known types that the
 * contract's [ServiceKnownType] attributes give (.NET passes them), so a class sent in an
 * interface-typed parameter or result is refused there. Apply gives each such operation a serializer
 * behavior that passes the operation's known types; service hosts and client channels call it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;

namespace Framework.WCFExtensions
{
    public class KnownTypesOperationBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesOperationBehavior(OperationDescription operation)
            : base(operation)
        {
            this.operation = operation;
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                if (operation.KnownTypes.Count == 0 || operation.Behaviors.Find<KnownTypesOperationBehavior>() != null)
                    continue;
                var current = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (current != null)
                    operation.Behaviors.Remove(current);
                operation.Behaviors.Add(new KnownTypesOperationBehavior(operation));
            }
        }

        private IList<Type> WithOperationKnownTypes(IList<Type> knownTypes)
        {
            return (knownTypes ?? new List<Type>()).Union(operation.KnownTypes).ToList();
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, WithOperationKnownTypes(knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, WithOperationKnownTypes(knownTypes));
        }
    }
}
