namespace System
{
    //
    // Summary:
    //     Supports cloning, which creates a new instance of a class with the same value
    //     as an existing instance.
    //
    // Usage note: Implement ICloneable when your application requires the ability to
    // create a copy of an object. We recommend that you provide strongly typed Clone
    // methods in addition to implementing the ICloneable interface. To encourage broader
    // usage of your Clone and Copy methods, they should be public members of objects
    // when it makes sense for that type. These methods can be shallow or deep copies,
    // but should be documented.
    //
    // By convention, the default implementation of the Object.MemberwiseClone method
    // performs a shallow copy; the default implementation of the ICloneable.Clone method
    // is a simple call to MemberwiseClone that returns the result of MemberwiseClone.
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ICloneable
    {
        //
        // Summary:
        //     Creates a new object that is a copy of the current instance.
        //
        // Returns:
        //     A new object that is a copy of this instance.
        object Clone();
    }
}
