/*
 * Carries a list of data parameters through .NET serialization as flat entries keyed by index; the
 * list field itself is skipped by the serializer. Each entry holds a parameter's name, value,
 * runtime value type and direction. Deserializing rebuilds the parameters as DbDataParameter
 * objects, so only those four properties come back.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Neo.Database;
using cyviRix.Framework.Interfaces;
using System.Linq;
using System.Text;
using cyviRix.Framework;
using System.Runtime.Serialization;

namespace cyviRix.Framework.NeoWrapper
{
    [Serializable()]
    public class PrmDataParametersSerializer : IPrmDataParametersSerializer, ISerializable
    {
        [NonSerialized]
        List<IDataParameter> dataParameters;

        public PrmDataParametersSerializer(List<IDataParameter> dataParameters)
        {
            // A null list is replaced with an empty one, so GetObjectData always has a list to
            // count.
            this.dataParameters = dataParameters ?? new List<IDataParameter>();
        }

        public List<IDataParameter> DataParameters
        {
            get { return dataParameters; }
            // Assignments are ignored; the list is only set by the constructors.
            set { }
        
        }

        public PrmDataParametersSerializer(SerializationInfo info, StreamingContext context)
        {
            int c = info.GetInt32("C");
            this.dataParameters = new List<IDataParameter>();

            for (int i = 0; i < c; i++)
            {
                DbDataParameter dparm = new DbDataParameter();
                dparm.ParameterName = info.GetString("N" + i);
                // The stored type lets the value be read back as its original type; a null value
                // was stored with type object.
                Type myType = (Type)info.GetValue("T" + i, typeof(Type));
                dparm.Value = info.GetValue("V" + i, myType);
                dparm.Direction = (ParameterDirection)info.GetValue("D" + i, typeof(ParameterDirection));
                dataParameters.Add(dparm);
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys are C for the count and N, T, V and D followed by the index, so two parameters
            // produce C, N0, T0, V0, D0, N1, T1, V1, D1.
            info.AddValue("C", this.dataParameters.Count);
            for (int i = 0; i < dataParameters.Count; i++)
            {
                IDataParameter dparm = dataParameters[i];
                info.AddValue("N" + i, dparm.ParameterName);
                info.AddValue("T" + i, dparm.Value == null ? typeof(object) : dparm.Value.GetType());
                info.AddValue("V" + i, dparm.Value);
                info.AddValue("D" + i, dparm.Direction);
            }
        }
    }
}
