/*
 * Maps each numeric message type to its concrete class and builds messages from a stream.
 * AddTypesFrom must run for an assembly before CreateZaldaroMessage can recognise its types. It
 * creates a throwaway instance of each concrete message to learn its MessageType and records the
 * class under that key. CreateZaldaroMessage then invokes the class's Stream constructor, which
 * reads header and payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zaldaro.BasicServicesModel;
using System.IO;

namespace Zaldaro.BasicServices.BinaryProtocol.Messages
{
    /*
     * Zaldaro.BasicServices.BinaryProtocol.Messages.ZaldaroMessageObjectFactory is the one responsible
     * to send FROM TCP Stream TO Magnets' Objects.
     */
    public static class ZaldaroMessageObjectFactory
    {
        private static Dictionary<Int16, Type> _MessageTypes = new Dictionary<Int16, Type>();

        public static void AddTypesFrom(Assembly assembly)
        {
            // 1) get the types from assembly
            foreach (Type t in assembly.GetTypes())
            {
                // 2) get all the types of message in the assembly
                if (!t.IsAbstract && t.IsSubclassOf(typeof(ZaldaroMessage)))
                {
                    // 3) sanity check, message must accept a stream in its constructor
                    ConstructorInfo parameterlessCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null);
                    // Any visibility is accepted here; the parameterless constructor is needed
                    // because MessageType is an instance property.
                    if (parameterlessCtor == null) throw new Exception("Zaldaro message" + t.ToString() + " must specify a parameterless constructor.");

                    ConstructorInfo streamCtor = t.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(Stream) }, null);
                    if (streamCtor == null) throw new Exception("Zaldaro message" + t.ToString() + " must specify a constructor with a stream parameter.");

                    // This throwaway instance also takes a number from the shared MsgID sequence.
                    ZaldaroMessage msg = (ZaldaroMessage)parameterlessCtor.Invoke(null);

                    // 4) For each type, populate all the message types
                    if (_MessageTypes.ContainsKey(msg.MessageType)) throw new Exception("ID " + msg.MessageType + " already in use for other message.");
                    // A second class with the same MessageType, or registering the same assembly
                    // twice, throws at the first clash, and types added before it stay in the map.
                    _MessageTypes.Add(msg.MessageType, t);
                }
            }
        }

        public static ZaldaroMessage CreateZaldaroMessage(Int16 MsgType, Stream DataStream)
        {
            Type MessageType;
            if (!_MessageTypes.TryGetValue(MsgType, out MessageType)) throw new Exception("Message not recognized : " + MsgType);


            // Only a non-public Stream constructor is looked up; every concrete message in these
            // files declares it internal.
            ConstructorInfo streamCtor = MessageType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Stream) }, null);
            if (streamCtor == null) throw new Exception("Zaldaro messages must specify a constructor with a stream parameter.");

            return streamCtor.Invoke(new object[] { DataStream }) as ZaldaroMessage;
        }
    }
}
