/*
 * Declares an entity that raises property-change notifications and keeps a dictionary from field
 * descriptors to field values, a value-type holder for one field, and a descriptor type built from
 * a property lambda.
 */
namespace ZalraVo.Common.EntityMeccano
{
    using System;
    using System.Collections.Generic;

    public class Entity : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly Dictionary<EntityFieldDescriptor, EntityField> fields = new Dictionary<EntityFieldDescriptor, EntityField>(); 

        protected object Get(EntityFieldDescriptor descriptor)
        {
            return null;
        }

        protected void Set(EntityFieldDescriptor descriptor, object value)
        {
            
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// As a struct, EntityField is copied when read from the dictionary, so setting Value on the
    /// copy leaves the stored entry unchanged.
    /// </summary>
    public struct EntityField
    {
        public object Value { get; set; }
    }

    /// <summary>
    /// The constructor is private, so descriptors come only from RegisterField, which inspects the
    /// lambda's expression tree without running it.
    /// </summary>
    public class EntityFieldDescriptor
    {
        private EntityFieldDescriptor(string fieldName)
        {
            
        }

        public static EntityFieldDescriptor RegisterField<TEntity, TProperty>(System.Linq.Expressions.Expression<Func<TEntity, TProperty>> property)
        {
            var paramType = property.Parameters[0].Type;
            var fieldName = paramType.Name;

            return new EntityFieldDescriptor(fieldName);
        }

        public string FieldName { get; private set; }
    }
}
