// null は継承できないので施策されたもの。
// A attributeがnullかどうかは、if(attribute == null)ではなく

// if(attribute)で判定します。

public class Nullable
{
    /// <summary>
    /// Lets an instance be tested as if(o); false only for a null reference.
    /// </summary>
    public static implicit operator bool(Nullable o){
        return !(o == null);
    }
}
