// Stand-in of Unity's Unity.Mathematics package: float3 as the game's sync data uses it.
namespace Unity.Mathematics;

public struct float3
{
    public float x;
    public float y;
    public float z;

    public float3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static float3 operator +(float3 lhs, float3 rhs) => new float3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
}
