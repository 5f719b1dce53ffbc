/*
 * Application-specific exception that carries only a message, with no inner exception.
 */
using System;
using System.Windows;

namespace EcViewModel {
  public class EtherCATConfigurationException : Exception {
    public EtherCATConfigurationException(string message) : base(message) { }
  }
}
