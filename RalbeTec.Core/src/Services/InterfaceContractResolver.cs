/*
 * Makes Json.NET build property lists from TInterface rather than from the runtime type, so an
 * object serialized with this resolver writes only the members declared on TInterface.
 */
namespace RalbeTec.Core.Services {
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    /// <summary>
    /// The only purpose of this class is to resolve <see cref="TInterface"/> type and have it serialized
    /// </summary>
    /// <typeparam name="TInterface">The type of the interface.</typeparam>
    /// <seealso cref="Newtonsoft.Json.Serialization.DefaultContractResolver" />
    public class InterfaceContractResolver<TInterface> : DefaultContractResolver where TInterface : class {

        /// <summary>
        /// Creates a  <see cref="TInterface"/> into a list of <see cref="JsonProperty"/> 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="memberSerialization"></param>
        /// <returns></returns>
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
            // The type argument is ignored, so every object contract this resolver builds, nested
            // ones included, gets TInterface's properties.
            return base.CreateProperties(typeof(TInterface), memberSerialization);
        }
    }
}
