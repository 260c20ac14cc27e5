using UnityEngine;

public delegate void Callback();
/// <summary>
/// A listener's type arguments have to match the broadcast's, as with int for the tutorial events.
/// </summary>
public delegate void Callback<T> (T arg1);
public delegate void Callback<T, U> (T arg1, U arg2);
public delegate void Callback<T, U, V> (T arg1, U arg2, V arg3);


/// <summary>
/// Event names shared by senders and listeners; the string value is the key, so two constants must
/// never share a value.
/// </summary>
public static class GameEvent
{
    public const string MOVE = "move";
    public const string TARGETTED = "target";
    public const string KILLED_ENEMY = "killed_enemy";
    public const string RETURN_HIT = "return_hit";
    public const string KILLED_PLAYER = "killed_player";
    public const string SCORE_CHANGE = "score_change";
    public const string SCORE_MULTIPLY = "score_multiply";
    public const string KEY_GOT = "key_got";
}
