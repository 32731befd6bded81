// Stand-in for the entity framework's namespace System.Data.Objects.DataClasses (it has no package for
// this platform): the related-entity collection that the probe cal file's rows hold.
#pragma warning disable
namespace System.Data.Objects.DataClasses
{
    /// <summary>The entities related to one entity: a plain collection that keeps what is added to it.</summary>
    public partial class EntityCollection<T> : global::System.Collections.ObjectModel.Collection<T>
    {
    }
}
