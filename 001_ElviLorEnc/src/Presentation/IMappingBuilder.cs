/*
 * Internal contract that builds a WPF ResourceDictionary.
 */
namespace ElviLor.Enc.Presentation {
    using System.Windows;

    interface IMappingBuilder {
        ResourceDictionary Build();
    }
}
