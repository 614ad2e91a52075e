// ErrorLogger and Error come from the error handling shared with FlexCare.
global using FlexCare.ErrorHandling;
