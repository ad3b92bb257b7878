/*
 * Declares an entity table limited to Entity types and a generic table index, both empty.
 */
namespace ZalraVo.Common.EntityMeccano
{
    public class EntityTable<E> where E : Entity
    {
        
    }

    public class EntityTableIndex<T>
    {

    }
}
