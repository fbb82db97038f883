/*
 * Snapshots a type's public instance fields and properties, sorted by name, into a fixed array of
 * Member wrappers read by index or enumeration.
 */
using System.Collections;



using System.Reflection;



namespace ElviLor.Enc.Net;

/// <summary>
/// 리플렉션으로 얻어진 Member 인스턴스를 모아서 IReadOnlyList<Member>인터페이스를 구현
/// </summary>
public sealed class MemberSet : IReadOnlyList<Member>
{
    private readonly Member[] _members;

    internal MemberSet(Type type)
    {
        // Goes through the cached member list, so building a set for the same type again reuses
        // that reflection result.
        _members = [.. type.GetPropertyMembers(BindingFlags.Instance | BindingFlags.Public).OrderBy(x => x.Name).Select(member => new Member(member))];
    }

    public IEnumerator<Member> GetEnumerator()
    {
        foreach (Member member in _members)
        {
            yield return member;
        }
    }

    public int Count => _members.Length;

    public Member this[int index] => _members[index];

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
