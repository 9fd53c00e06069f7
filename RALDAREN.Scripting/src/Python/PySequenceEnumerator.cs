/*
 * Enumerates a PySequence by index: MoveNext advances from before the first item and Current reads
 * that position.
 */
using System.Collections;
using System.Collections.Generic;

namespace RALDAREN.Scripting.Python
{
	class PySequenceEnumerator : IEnumerator
	{
    #region Variable binding

    private PySequence _sequence;
    private int _index;

    #endregion

    #region Initialization

    public PySequenceEnumerator(PySequence sequence)
    {
      _sequence = sequence;
      _index = -1;
    }

    #endregion

    #region IEnumerator members

    public void Reset()
    {
      _index = -1;
    }
    
    public object Current
    {
      get
      {
        return _sequence[_index];
      }
    }

    public bool MoveNext()
    {
      ++_index;
      // With Count 3, indices 0, 1 and 2 return true; 3 returns false.
      return _index < _sequence.Count;
    }

    #endregion
  }
}
