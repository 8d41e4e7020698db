/*
 * Stores items in fixed-size chunks linked in a chain, so growing the array adds a new chunk and
 * never copies earlier items. push fills the last chunk and starts a new one when it is full.
 * GetEnumerator walks the full chunks, then the partly filled last one.
 */
using System.Collections.Generic;
using System.Collections;

namespace awrevit
{
    public class aw_array<T>
    {
        private class aw_array_chain
        {
            public T[] _data;
            public aw_array_chain _next;
            
            public aw_array_chain(uint sz)
            {
                _data = new T[sz];
                _next = null;
            }
        }
        
        /// <summary>
        /// _chain is the head chunk, _current_chain is the last chunk being filled, and
        /// _current_chain_index is the next free slot in it.
        /// </summary>
        private aw_array_chain _chain;
        private aw_array_chain _current_chain;
        private uint _current_chain_index;
        private uint _buffer_size;
        public uint _size;
        
        public aw_array()
        {
            _chain = null;
            _buffer_size = 1024;
            // Starting the index at the chunk size makes the first push allocate the head chunk,
            // so an empty array holds no chunk.
            _current_chain_index = _buffer_size;
            _size = 0;
        }
        
        public aw_array(uint buffer_size)
        {
            _chain = null;
            _buffer_size = buffer_size;
            _current_chain_index = _buffer_size;
            _size = 0;
        }
        
        public void push(T t)
        {
            // Example with buffer size 1024: after 2500 pushes there are three chunks and the
            // index in the last one is 452 (2500 - 2048).
            if (_current_chain_index == _buffer_size)
            {
                aw_array_chain new_chain = new aw_array_chain(_buffer_size);
                if (_chain == null)
                    _current_chain = _chain = new_chain;
                else
                {
                    _current_chain._next = new_chain;
                    _current_chain = new_chain;
                }
                _current_chain_index = 0;
            }
            
            _current_chain._data[_current_chain_index] = t;
            ++_current_chain_index;
            ++_size;
        }
        
        public IEnumerator<T> GetEnumerator()
        {
            aw_array_chain chain = _chain;
            while (chain != null)
            {
                // The loop stops at the last chunk because only its first _current_chain_index
                // slots hold pushed items.
                if (chain == _current_chain) break;
                for (uint n = 0; n < _buffer_size; ++n)
                    yield return chain._data[n];
                chain = chain._next;
            }
            
            if (_current_chain != null)
            {
                for (uint n = 0; n < _current_chain_index; ++n)
                    yield return chain._data[n];
            }
        }
    }
}
