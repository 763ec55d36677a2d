// A plain stand-in for Unity.Collections, not the real one.
namespace Unity.Collections;

public struct FixedString32Bytes
{
    private string value;

    public static implicit operator FixedString32Bytes(string value) => new FixedString32Bytes { value = value };

    public bool IsEmpty => string.IsNullOrEmpty(value);

    public override string ToString() => value ?? string.Empty;
}
