/*
 * Entity Framework context over PostgreSQL holding lottery coupon records. GetContext builds a
 * fresh context from the plugin's static connection string, the constructor makes sure the
 * database exists, and AddLottary inserts a coupon only when its number is not stored yet, then
 * saves and returns that number.
 */
using Get.Front.SelleTor.Models.DTOs;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;

namespace Get.Front.SelleTor.Models;


public class PostgresDBContext : DbContext
{
    public static PostgresDBContext GetContext()
    {
        var optionsBuilder = new DbContextOptionsBuilder();
        optionsBuilder.UseNpgsql(SelleTorPlugin.DbConnectionString);
        return new PostgresDBContext(optionsBuilder.Options);
    }

    public PostgresDBContext(DbContextOptions options) : base(options)
    {
        // Runs on every construction and creates the database and its tables when absent, so
        // connection or permission failures surface already when the context is built.
        Database.EnsureCreated();
    }

    public DbSet<LotteryEntity> Lotteries { get; set; }
    public List<LotteryEntity> GetLottaries() => Lotteries.ToList();

    /// <summary>
    /// Adding new lottery coupon
    /// </summary>
    /// <param name="lottery">The model of the entity</param>
    /// <returns>Added coupon number</returns>
    internal long AddLottary(LotteryEntity lottery)
    {
        // A duplicate coupon number throws before SaveChanges, so nothing is written for that
        // call.
        var existingLotterie = Lotteries.FirstOrDefault(x => x.CouponNumber == lottery.CouponNumber);
        if (existingLotterie == null)
        {
            var result = this.Add(lottery);
            existingLotterie = result.Entity;
        }
        else
        {
            throw new System.Exception($"Duplicated coupone number '{lottery.CouponNumber}'");
        }
        this.SaveChanges();
        return existingLotterie.CouponNumber;
    }
}
