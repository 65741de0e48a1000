using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using cyviRix.Framework.NeoWrapper;
using Neo.Database;
using Xunit;

namespace Framework.Tests
{
    public class SerializationTests
    {
        static T OverTheWire<T>(T obj)
        {
            var bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }

        [Fact]
        public void ParameterListCrossesTheWire()
        {
            var uid = Guid.NewGuid();
            var list = new List<IDataParameter> {
                new DbDataParameter { ParameterName = "@uid", Value = uid },
                new DbDataParameter { ParameterName = "@name", Value = "x" },
                new DbDataParameter { ParameterName = "@none", Value = DBNull.Value },
                new DbDataParameter { ParameterName = "@count", Value = 7, Direction = ParameterDirection.InputOutput },
            };
            var back = OverTheWire(new PrmDataParametersSerializer(list)).DataParameters;
            Assert.Equal(4, back.Count);
            for (int i = 0; i < list.Count; i++)
            {
                Assert.Equal(list[i].ParameterName, back[i].ParameterName);
                Assert.Equal(list[i].Value, back[i].Value);
                Assert.Equal(list[i].Direction, back[i].Direction);
            }
        }

        [Fact]
        public void LargeObjectGoesThroughPrmDataStreamInChunks()
        {
            var big = new List<string>();
            for (int i = 0; i < 2000; i++)
                big.Add("line " + i);
            var outgoing = new PrmDataStream(big);
            Assert.Equal(big, (List<string>)PDSUtility.GetObject(outgoing, 1000));
            var incoming = new PrmDataStream();
            PDSUtility.PutObject(incoming, big, 1000);
            Assert.Equal(outgoing.Length, incoming.Length);
            Assert.Equal(big, (List<string>)incoming.GetObject());
        }
    }
}
