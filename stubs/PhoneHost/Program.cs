// The start: stands in for the phone's launcher, which cannot be had here. It creates the real App,
// hands it to the stand-in phone with /MainPage.xaml and feeds it the commands typed on standard
// input, printing the screen after each.
using System;
using Microsoft.Phone;

Phone.Start(() => new StorageAnalyzer.App(), "/MainPage.xaml");
Console.Write(Phone.Input("show"));
string line;
while (!Phone.IsClosed && (line = Console.ReadLine()) != null)
    Console.Write(Phone.Input(line));
