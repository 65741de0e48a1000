/*
 * Mono's WCF formatters build their serializers without the operation's known types (the
 * [ServiceKnownType]s of a contract), so a context or value that a contract declares as an
 * interface or object can't cross. This serializer behaviour hands them over, as .NET does;
 * ServiceActivation applies it to the services' endpoints and ClientChannel to its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;

namespace Framework.WCFExtensions
{
    public class KnownTypesSerializerOperationBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesSerializerOperationBehavior(OperationDescription operation)
            : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                if (operation.KnownTypes.Count > 0 && !(operation.Behaviors.Find<DataContractSerializerOperationBehavior>() is KnownTypesSerializerOperationBehavior))
                {
                    operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                    operation.Behaviors.Add(new KnownTypesSerializerOperationBehavior(operation));
                }
            }
        }
    }
}
