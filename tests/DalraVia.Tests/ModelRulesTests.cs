/*
 * Checks two model rules without starting the app: how a product's quantity commands step and
 * report, and what the null-to-bool converter returns with and without the Inverted parameter.
 */
using DalraVia.Converters;
using DalraVia.Models;

namespace DalraVia.Tests;

public class ModelRulesTests
{
    [Fact]
    public void QuantityCommandsStepByOneNeverBelowZeroAndHandTheProductOn()
    {
        var handed = new List<int>();
        var product = new ProductModel(UpdateCart: p => handed.Add(p.Quantity), ShowDetail: _ => { }) { Quantity = 1 };

        product.IncreaseCommand.Execute(null);
        product.DecreaseCommand.Execute(null);
        product.DecreaseCommand.Execute(null);
        product.DecreaseCommand.Execute(null);

        Assert.Equal(0, product.Quantity);
        // Trace from 1: increase gives 2, the decreases give 1 then 0, and the last decrease stays
        // at 0 without calling UpdateCart, so only three quantities are handed on.
        Assert.Equal([2, 1, 0], handed);
    }

    [Fact]
    public void NullToBoolConverterIsTrueForAValueAndInvertedFlipsIt()
    {
        var converter = new NullToBoolConverter();

        Assert.Equal(true, converter.Convert("x", typeof(bool), null, null));
        Assert.Equal(false, converter.Convert(null, typeof(bool), null, null));
        Assert.Equal(false, converter.Convert("x", typeof(bool), "Inverted", null));
        Assert.Equal(true, converter.Convert(null, typeof(bool), "Inverted", null));
    }
}
