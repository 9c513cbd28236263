/*
 * Two result types: Either holds one of two values with a flag saying which, and Try holds a value
 * or an exception. Either's operations work on the Right side and pass a Left through unchanged,
 * so chains of mapRight, flatMapRight or SelectMany stop at the first Left. Try turns into Either
 * with the exception text as Left. getOrLog writes the exception to the default log and returns
 * None.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELLib.Functional {
  public readonly partial struct Either<A, B> : IEquatable<Either<A, B>> {
    readonly A _left;
    readonly B _right;
    /// <summary>
    /// The only discriminator; a default-initialised Either has it false and so reads as Left
    /// holding default(A).
    /// </summary>
    internal readonly bool isRight;
    internal bool isLeft => !isRight;

    public Either(A left) { _left = left; _right = default; isRight = false; }
    public Either(B right) { _left = default; _right = right; isRight = true; }

    public static Either<A, B> Left(A a) => new Either<A, B>(a);
    public static Either<A, B> Right(B b) => new Either<A, B>(b);
    public static implicit operator Either<A, B>(A a) => new Either<A, B>(a);
    public static implicit operator Either<A, B>(B b) => new Either<A, B>(b);

    public Option<A> leftValue => isLeft ? new Option<A>(_left) : Option<A>.None;
    public Option<B> rightValue => isRight ? new Option<B>(_right) : Option<B>.None;

    public C fold<C>(Fn<A, C> onLeft, Fn<B, C> onRight) => isRight ? onRight(_right) : onLeft(_left);
    public void voidFold(Act<A> onLeft, Act<B> onRight) { if (isRight) onRight(_right); else onLeft(_left); }
    public Either<A, C> mapRight<C>(Fn<B, C> f) => isRight ? new Either<A, C>(f(_right)) : new Either<A, C>(_left);
    public Either<A, C> flatMapRight<C>(Fn<B, Either<A, C>> f) => isRight ? f(_right) : new Either<A, C>(_left);
    /// <summary>
    /// Lets LINQ query syntax bind over Either: from b in x from c in f(b) select project(b, c); a
    /// Left from either step becomes the result.
    /// </summary>
    public Either<A, D> SelectMany<C, D>(Fn<B, Either<A, C>> f, Fn<B, C, D> project) {
      if (isLeft) return new Either<A, D>(_left);
      var b = _right;
      return f(b).mapRight(c => project(b, c));
    }
    public B getOrElse(B orElse) => isRight ? _right : orElse;
    public Try<B> toTry(Fn<A, Exception> onLeft) => isRight ? new Try<B>(_right) : new Try<B>(onLeft(_left));

    /// <summary>
    /// Equal only when both are on the same side with equal values there; the unused side is
    /// ignored.
    /// </summary>
    public bool Equals(Either<A, B> o) => isRight == o.isRight && (isRight
      ? EqualityComparer<B>.Default.Equals(_right, o._right)
      : EqualityComparer<A>.Default.Equals(_left, o._left));
    public override bool Equals(object o) => o is Either<A, B> e && Equals(e);
    /// <summary>
    /// The +1 separates Right(x) from Left(x) when both sides hash x alike: a hash of 5 gives 155
    /// for Left and 156 for Right.
    /// </summary>
    public override int GetHashCode() => isRight ? EqualityComparer<B>.Default.GetHashCode(_right) * 31 + 1 : EqualityComparer<A>.Default.GetHashCode(_left) * 31;
    public override string ToString() => isRight ? $"Right({_right})" : $"Left({_left})";
  }

  public readonly partial struct Try<A> {
    readonly A _value;
    readonly Exception _exception;

    public Try(A value) { _value = value; _exception = null; }
    /// <summary>
    /// A null exception is replaced, so a constructed failure never looks like a success.
    /// </summary>
    public Try(Exception exception) { _value = default; _exception = exception ?? new ArgumentNullException(nameof(exception)); }

    public B fold<B>(Fn<A, B> onValue, Fn<Exception, B> onException) => _exception == null ? onValue(_value) : onException(_exception);
    public Either<string, A> toEitherStr => _exception == null ? new Either<string, A>(_value) : new Either<string, A>(_exception.ToString());
    public Option<A> getOrLog(string errorMessage, UnityEngine.Object context = null) {
      if (_exception == null) return new Option<A>(_value);
      // Logs at ERROR with the message followed by the exception text on a new line.
      Log.@default.error(errorMessage, _exception);
      return Option<A>.None;
    }
    public override string ToString() => _exception == null ? $"Success({_value})" : $"Error({_exception.Message})";
  }
}
