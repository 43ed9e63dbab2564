using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace Microscopic_Traffic_Simulator___Model.Utilities
{
    /*Lets a file bring back only the model's own objects, so that one from elsewhere cannot
     *make objects of other types while it is read.*/
    internal class ModelTypesBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (!IsModelType(type))
                throw new SerializationException("The file holds objects of type " + typeName + ".");
            return type;
        }

        private static bool IsModelType(Type type)
        {
            if (type == null)
                return false;
            // The lists of lanes and of their inner nodes.
            if (type.IsGenericType)
                return type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments().All(IsModelType);
            return type.Assembly == typeof(ModelTypesBinder).Assembly
                || type == typeof(TimeSpan) || type == typeof(Point) || type == typeof(Vector);
        }
    }
}
