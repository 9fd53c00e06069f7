/*
 * Checks ScriptObjectDictionary's naming rules. Add appends a number to the base name, and Rename
 * and Remove keep the indexer in step. Bad names and unknown entries raise ArgumentException and
 * leave the contents unchanged.
 */
using System;
using RALDAREN.Scripting;
using Xunit;

namespace RALDAREN.Scripting.Tests
{
    public class ScriptObjectDictionaryTests
    {
        [Fact]
        public void AddGeneratesUniqueNamesThatRenameAndRemoveFollow()
        {
            ScriptObjectDictionary dictionary = new ScriptObjectDictionary();
            Memory first = new Memory();
            Memory second = new Memory();

            dictionary.Add(first, "mem");
            dictionary.Add(second, "mem");
            // Numbering starts at 1 even for the first object with a given base name.
            Assert.Equal("mem1", first.Name);
            Assert.Equal("mem2", second.Name);
            Assert.Same(second, dictionary["mem2"]);

            dictionary.Rename(first, "scratch");
            Assert.Equal("scratch", first.Name);
            // The indexer returns null for a name it does not hold instead of throwing.
            Assert.Null(dictionary["mem1"]);
            Assert.Same(first, dictionary["scratch"]);

            Memory third = new Memory();
            dictionary.Add(third, "mem");
            // mem1 was freed by the rename, so the new object takes it rather than mem3.
            Assert.Equal("mem1", third.Name);

            dictionary.Remove(second);
            Assert.Null(dictionary["mem2"]);
            // first (now scratch) and third (mem1) remain.
            Assert.Equal(2, dictionary.Count);
        }

        [Fact]
        public void BadNamesAndMissingEntriesAreRefused()
        {
            ScriptObjectDictionary dictionary = new ScriptObjectDictionary();
            Memory first = new Memory();
            Memory second = new Memory();
            dictionary.Add(first, "mem");
            dictionary.Add(second, "mem");

            Assert.Throws<ArgumentException>(() => dictionary.Add(new Memory(), ""));
            Assert.Throws<ArgumentException>(() => dictionary.Add(new Memory(), null));
            // Renaming onto a name already in use is refused.
            Assert.Throws<ArgumentException>(() => dictionary.Rename(first, "mem2"));
            Assert.Throws<ArgumentException>(() => dictionary.Rename(new Memory { Name = "absent" }, "other"));
            Assert.Throws<ArgumentException>(() => dictionary.Remove(new Memory { Name = "absent" }));
            // The failed calls left first's name and the entry count unchanged.
            Assert.Equal("mem1", first.Name);
            Assert.Equal(2, dictionary.Count);
        }
    }
}
